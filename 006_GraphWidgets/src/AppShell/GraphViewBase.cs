/*
 * Base for graph views. It holds the plot data, the axisCalculator object and the renderer that
 * subclasses draw with. It reports flipped coordinates, so y grows downward from the top edge.
 */
using System;

using AppKit;
using CoreGraphics;
using OperationCanceledException = System.OperationCanceledException;

namespace AppShell
{
    public class GraphViewBase : NSView
    {
        protected App.Common.HostLatencyTracker axisCalculator;
        protected Apple.Interop.LatencyGraph renderer;
        protected Callbacks.PlotData plotData;

        public override bool IsFlipped => true;

        public GraphViewBase (Callbacks.PlotData plotData, App.Common.HostLatencyTracker axisCalculator, Apple.Interop.LatencyGraph renderer)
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
