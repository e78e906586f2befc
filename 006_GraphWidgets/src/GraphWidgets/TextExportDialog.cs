using System;
using System.Threading.Tasks;
using AppKit;
using AppShell;
using CoreGraphics;
using TraceWindows;

namespace GraphWidgets
{
    /// <summary>
    /// Asks how to export a trace as text: only the time range shown in the graphs or all the data, one row per
    /// sample time with a column per hop ("wide") or one row per hop and sample, and the time format (empty: the
    /// exporter's default). Export completes with the options; Cancel throws <see cref="OperationCanceledException"/>.
    /// </summary>
    public static class TextExportDialog
    {
        /// <summary>The options chosen.</summary>
        public class ExportOptions
        {
            public ExportOptions(bool rangeLimited, bool wideFormat, string format)
            {
                RangeLimited = rangeLimited;
                WideFormat = wideFormat;
                Format = format ?? string.Empty;
            }

            public bool RangeLimited { get; }

            public bool WideFormat { get; }

            public string Format { get; }

            /// <summary>True to export only the range shown; false for all the session's data.</summary>
            public bool IsRangeLimited() => RangeLimited;

            /// <summary>True for one row per sample time with a column per hop.</summary>
            public bool GetSelectedHosts() => WideFormat;

            public string GetFormat() => Format;
        }

        /// <summary>The options the dialog starts with (and returns when nobody changes them).</summary>
        public static bool DefaultRangeLimited { get; set; } = true;

        public static bool DefaultWideFormat { get; set; }

        public static string DefaultFormat { get; set; } = string.Empty;

        public static Task<ExportOptions> ShowAsync(NSWindow window, ExportTimeRange range)
        {
            var result = new TaskCompletionSource<ExportOptions>(TaskCreationOptions.RunContinuationsAsynchronously);
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                var accessory = new NSView(new CGRect(0, 0, 300, 60));
                var rangeBox = new NSButton(new CGRect(0, 32, 300, 20)) { State = DefaultRangeLimited ? NSCellStateValue.On : NSCellStateValue.Off };
                rangeBox.SetButtonType(NSButtonType.Switch);
                var wideBox = new NSButton(new CGRect(0, 4, 300, 20)) { State = DefaultWideFormat ? NSCellStateValue.On : NSCellStateValue.Off };
                wideBox.SetButtonType(NSButtonType.Switch);
                accessory.AddSubview(rangeBox);
                accessory.AddSubview(wideBox);

                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    MessageText = LocalizationResources.Strings.TextFileExportSaveDialogTitle,
                    AccessoryView = accessory
                };
                alert.AddButton(LocalizationResources.Strings.TextFileExportSaveDialogTitle);
                alert.AddButton(App.StringTables.StringCache.Cancel());

                void Answer(nint response)
                {
                    if ((long)response != (long)NSAlertButtonReturn.First)
                    {
                        result.TrySetCanceled();
                        return;
                    }
                    result.TrySetResult(new ExportOptions(rangeBox.State == NSCellStateValue.On, wideBox.State == NSCellStateValue.On, DefaultFormat));
                }

                if (window == null)
                    Answer(alert.RunModal());
                else
                    alert.BeginSheetForResponse(window, Answer);
            });
            return result.Task;
        }
    }
}
