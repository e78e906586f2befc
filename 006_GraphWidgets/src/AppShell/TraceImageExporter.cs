/*
 * Produces images of a trace window in two ways. ExportPngAsync renders the columns and time graph
 * through a GraphExporter onto a canvas at twice the window's size and writes PNG bytes to the
 * given stream. SaveWatermarkedImageAsync instead draws the window's own grid and time-graph
 * layers into a bitmap with a version watermark strip, encodes it as PNG and writes it to a path
 * chosen in a save dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using a;
using App.StringTables;
using AppKit;
using c;
using CoreGraphics;
using CoreText;
using D;
using Apple.Interop;
using GraphWidgets;
using NGraphics;
using TraceWindows;

namespace AppShell
{
    public static class TraceImageExporter
    {
        public static async Task ExportPngAsync(TraceWindowController2 windowController, Stream output)
        {
            GraphExporter exporter = null;
            ColumnSet columns = null;
            // Only these two controller kinds set exporter and columns, and the render call below
            // needs exporter to be set.
            if (windowController is GraphWidgets.TraceWindowController traceController)
            {
                exporter = new GraphExporter(traceController.ViewModel, traceController.ViewModel.GetGridData());
                columns = traceController.ViewModel.GetColumnSet();
            }
            else if (windowController is ISummaryWindow summaryWindow)
            {
                var rows = windowController.GetTraceTable().Rows.Select(row => row.RowItem());
                var settings = new GraphExportSettings(summaryWindow.ViewModel, summaryWindow.ViewModel.GetColumnSet(), rows,
                    await summaryWindow.ViewModel.GetGraphScaleAsync());
                exporter = new GraphExporter(summaryWindow.ViewModel, settings);
                columns = summaryWindow.ViewModel.GetColumnSet();
            }

            var frame = windowController.Window.ContentView.Frame;
            nfloat width = frame.Width;
            var graphHolder = windowController.Window.ContentViewController.GetTimeGraphController().GetGraph();
            var timeGraph = graphHolder.Graphs.FirstOrDefault();
            // Height comes from the first graph only and stays 0 when there is none.
            double height = 0;
            if (timeGraph != null)
                height = graphHolder.GetGraphFrame(timeGraph).Height;
            var states = windowController.GetTraceTable().GetColumnDisplayStates();

            IImageCanvas canvas = null;
            // The factory sizes the canvas at twice the requested size and scales drawing by 2, so
            // a 400 by 300 request gives an 800 by 600 image; canvas is captured here and read
            // once rendering finishes.
            await exporter.RenderToCanvasAsync(width, height, columns, states, (w, h) =>
            {
                int scale = 2;
                canvas = Platforms.Current.CreateImageCanvas(new Size(w * scale, h * scale), 1, true);
                canvas.Scale(scale);
                return canvas;
            }, null);
            canvas.GetImage().SaveAsPng(output);
        }

        public static async Task SaveWatermarkedImageAsync(GraphWidgets.TraceWindowController controller)
        {
            TraceWindow window = controller.Window;
            CGRect bounds = window.ContentView.Bounds;
            var watermark = new TextMeasurer(new CTFont(StringCache.WatermarkFontName(), 11));
            string format = LocalizationResources.Strings.ImageExportWatermark;
            string version = ApplicationVersion.Current().GetVersion().ToString();
            string text = string.Format(format, version);
            CGSize size = watermark.MeasureSize(text);
            // If the one-line watermark is wider than the content, a newline is appended after the
            // version and the text is measured again.
            if (size.Width > window.ContentView.Bounds.Width)
            {
                text = string.Format(format, version + Environment.NewLine);
                size = watermark.MeasureSize(text);
            }
            // Adds 6 points of padding, then Inflate grows the height by twice that, so a
            // 600-point view with a 20-point strip becomes 640.
            size.Height += 6;
            bounds.Inflate(0, size.Height);

            // Graphics state is saved globally because the bitmap context becomes current; the
            // state and font smoothing are restored after drawing.
            NSGraphicsContext.GlobalSaveGraphicsState();
            TextMeasurer.SetFontSmoothing(true);
            var bitmap = new NSBitmapImageRep(IntPtr.Zero, (nint)bounds.Width, (nint)bounds.Height, 8, 4, true, false,
                NSColorSpace.DeviceRGB, NSBitmapFormat.AlphaFirst, 0, 0);
            var context = NSGraphicsContext.FromBitmap(bitmap);
            NSGraphicsContext.CurrentContext = context;
            CGContext cg = context.GraphicsPort;
            cg.SetFillColor(NSColor.FromHsba(0, 0, 0.94f, 1).CGColor);
            cg.FillRect(bounds);
            // Flips the y axis and shifts it by the content height plus one strip, so the layers
            // render top-down in the bitmap.
            cg.ConcatCTM(new CGAffineTransform(1, 0, 0, -1, 0, window.ContentView.Bounds.Height + size.Height));
            // Setting WantsLayer makes sure a backing layer exists before it is rendered.
            window.ContentView.TraceGrid.WantsLayer = true;
            window.ContentView.TraceGrid.Layer.RenderInContext(cg);
            cg.SaveState();
            // The time graph is drawn below the grid by translating to the grid's bottom edge,
            // inside a save and restore pair so the watermark is unaffected.
            cg.TranslateCTM(0, window.ContentView.TraceGrid.Frame.Bottom);
            window.ContentView.TimeGraphHolder.WantsLayer = true;
            window.ContentView.TimeGraphHolder.Layer.RenderInContext(cg);
            cg.RestoreState();
            // Centred horizontally: with an 800-point width and 300-point text, x is 250.
            watermark.DrawLeftAligned(cg, text, bounds.Width / 2 - size.Width / 2, bounds.Height - size.Height * 2, size.Height / 2 + 3,
                ColorExtensions.ToCGColor(DisplayPreferences.WatermarkColor()));
            TextMeasurer.SetFontSmoothing(false);
            NSGraphicsContext.GlobalRestoreGraphicsState();
            // The PNG is encoded before the dialog opens, so the saved file shows the window as it
            // was when the export was requested.
            var imageData = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);

            try
            {
                var dialog = new AlertRequest(LocalizationResources.Strings.ImageExportDialogTitle, controller.ViewModel.GetTarget().PreferredName,
                    new string[] { StringCache.PngFileExtension() });
                string path = await dialog.ShowAsync();
                // Writes atomically; if showing the dialog throws OperationCanceledException, it
                // is caught below and nothing is saved.
                imageData.Save(path, true);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
