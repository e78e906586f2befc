using System;
using AppKit;
using AppShell;
using Seldevel.ImportExport;
using TraceWindows;

namespace GraphWidgets
{
    /// <summary>
    /// Tells the user that a trace file failed its checksum (it is damaged) and offers to send a report: Report
    /// hands a <see cref="CrcValidationFailedException"/> to the exception reporter's dialog, Cancel closes.
    /// </summary>
    public class ErrorReportingController
    {
        private readonly Exception error;

        public ErrorReportingController() : this(null)
        {
        }

        public ErrorReportingController(Exception error)
        {
            this.error = error ?? new CrcValidationFailedException(true);
        }

        /// <summary>True once the user chose to report the damaged file.</summary>
        public bool Reported { get; private set; }

        public void Show()
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = AppDelegate.a() ?? string.Empty,
                    InformativeText = error.Message ?? string.Empty
                };
                alert.AddButton(App.StringTables.StringCache.EmptyStr());
                alert.AddButton(App.StringTables.StringCache.Cancel());
                if ((long)alert.RunModal() == (long)NSAlertButtonReturn.First)
                {
                    Reported = true;
                    ExceptionReporter.Instance.ShowErrorDialog(error);
                }
            });
        }
    }
}
