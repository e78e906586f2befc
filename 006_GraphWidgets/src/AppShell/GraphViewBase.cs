using System;

using AppKit;
using CoreGraphics;
using OperationCanceledException = System.OperationCanceledException;

namespace AppShell
{
    public class GraphViewBase : NSView
    {
        protected a.AxisTickCalculator axisCalculator;
        protected Apple.Interop.LatencyGraph renderer;
        protected Callbacks.PlotData plotData;

        public override bool IsFlipped => true;

        public GraphViewBase (Callbacks.PlotData plotData, a.AxisTickCalculator axisCalculator, Apple.Interop.LatencyGraph renderer)
        {
            this.plotData = plotData;
            this.axisCalculator = axisCalculator;
            this.renderer = renderer;
        }
        public GraphViewBase (IntPtr handle) : base (handle)
        {
        }
    }
}
