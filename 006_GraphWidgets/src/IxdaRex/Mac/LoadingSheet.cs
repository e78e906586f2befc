using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex.Mac
{
    /// <summary>
    /// A small sheet (or window, with no parent) telling that a long job runs: a message, a progress bar and,
    /// when cancelable, a Cancel button. The job watches <see cref="CancelToken"/>; the Cancel button cancels it,
    /// and the job cancels it when done, which closes the sheet.
    /// </summary>
    public class LoadingSheet : NSWindow
    {
        private readonly NSTextField messageLabel;
        private readonly NSProgressIndicator progress;
        private readonly NSWindow parent;
        private int closed;

        private LoadingSheet(bool isCancelable, string message, NSWindow parent)
            : base(new CGRect(0, 0, 360, isCancelable ? 110 : 80), NSWindowStyle.Titled, NSBackingStore.Buffered, false)
        {
            this.parent = parent;
            CancelToken = new CancellationTokenSource();
            var content = new NSView(new CGRect(0, 0, 360, isCancelable ? 110 : 80));
            messageLabel = NSTextField.CreateLabel(message ?? string.Empty);
            messageLabel.Frame = new CGRect(20, content.Frame.Height - 34, 320, 18);
            content.AddSubview(messageLabel);
            progress = new NSProgressIndicator(new CGRect(20, content.Frame.Height - 60, 320, 16))
            {
                Indeterminate = true,
                MinValue = 0d,
                MaxValue = 100d
            };
            progress.StartAnimation(this);
            content.AddSubview(progress);
            if (isCancelable)
            {
                var cancel = new NSButton(new CGRect(260, 12, 80, 28)) { Title = App.StringTables.StringCache.Cancel() };
                cancel.Activated += (sender, e) => CancelToken.Cancel();
                content.AddSubview(cancel);
            }
            ContentView = content;
            CancelToken.Token.Register(() => NSApplication.SharedApplication.BeginInvokeOnMainThread(CloseSheet));
        }

        /// <summary>Cancelled by the Cancel button, or by the job when it ends; either closes the sheet.</summary>
        public CancellationTokenSource CancelToken { get; }

        /// <summary>The progress in percent; setting it turns the bar from indeterminate to determinate.</summary>
        public double ProgressPercent
        {
            get => progress.DoubleValue;
            set
            {
                progress.Indeterminate = false;
                progress.DoubleValue = Math.Max(0d, Math.Min(100d, value));
            }
        }

        /// <summary>The message shown.</summary>
        public override string Title
        {
            get => messageLabel?.StringValue ?? base.Title;
            set
            {
                base.Title = value ?? string.Empty;
                if (messageLabel != null)
                {
                    messageLabel.StringValue = value ?? string.Empty;
                }
            }
        }

        /// <summary>Shows the sheet on <paramref name="window"/> (or as a window of its own when null).</summary>
        public static LoadingSheet Show(bool isCancelable, string message, NSWindow window = null)
        {
            var sheet = new LoadingSheet(isCancelable, message, window);
            if (window != null)
            {
                window.BeginSheet(sheet, null);
            }
            else
            {
                sheet.Center();
                sheet.MakeKeyAndOrderFront(null);
            }
            return sheet;
        }

        private void CloseSheet()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            progress.StopAnimation(this);
            if (parent != null && SheetParent == parent)
            {
                parent.EndSheet(this);
            }
            Close();
        }
    }
}
