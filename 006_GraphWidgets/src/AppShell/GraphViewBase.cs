using System;

using AppKit;
using CoreGraphics;
using OperationCanceledException = System.OperationCanceledException;

namespace AppShell
{
    public class GraphViewBase : NSView
    {
        protected a.AxisTickCalculator axisCalculator;
        protected F.GraphRenderer renderer;
        protected Callbacks.PlotData plotData;

        public override bool IsFlipped => true;

        public GraphViewBase (Callbacks.PlotData plotData, a.AxisTickCalculator axisCalculator, F.GraphRenderer renderer)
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
