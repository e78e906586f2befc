/*
 * Draws a graph's scale labels. The renderer first paints the scale grid in three colors taken
 * from the current theme. Then one label with an "ms" suffix is written for each entry of
 * ticks.A(). An OperationCanceledException raised while drawing goes to the error dialog instead
 * of escaping DrawRect.
 */
using System;

using AppKit;
using CoreGraphics;

using LocalizationResources;
using OperationCanceledException = System.OperationCanceledException;


namespace GraphWidgets
{
    public class TimeLabelsView : AppShell.GraphViewBase // NSView
    {
        public TimeLabelsView (Callbacks.PlotData plotData, App.Common.HostLatencyTracker axisCalculator, Apple.Interop.LatencyGraph renderer) : base (plotData, axisCalculator, renderer)
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;

                D.BrushStyle style = DarkModeDetector.GetThemeSettings();
                renderer.DrawScaleGrid(context, Bounds, Apple.Interop.ColorExtensions.ToCGColor(style.Ng), Apple.Interop.ColorExtensions.ToCGColor(style.NG), Apple.Interop.ColorExtensions.ToCGColor(style.Nf));

                float y = float.NaN;
                var ticks = axisCalculator.A(renderer.DisplaySettings,  (float)Bounds.Height);

                for (int k = 0; k < ticks.A().Count; k++)     // count is the number of ticks we're going to have
                {
                    // The value is (k + 1) times ticks.a(), formatted with ticks.B(). Index 0
                    // gives the first multiple rather than zero; for example, k = 2 gives 3 ×
                    // ticks.a().
                    string label = string.Format(ticks.B(), (k + 1)*ticks.a()) + "ms";

                    CGSize size = renderer.Font.MeasureSize(label);

                    // In flipped coordinates, +2 moves the text down, below its line.
                    y = ticks.A() [k] + 2;// 2 is so text isn't immediately on top of/under line

                    // x is the label width plus 5 points, so longer labels start further to the
                    // right.
                    renderer.Font.DrawLeftAligned(context, label, (nfloat)size.Width + 5, (nfloat)y, renderer.Font.GetCapHeight(), Apple.Interop.ColorExtensions.ToCGColor(D.ThemeAttributes.F(DarkModeDetector.GetAppearanceMode())));
                }
            }
            catch (OperationCanceledException e)
            {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog(e);
            }
        }
    }
}
