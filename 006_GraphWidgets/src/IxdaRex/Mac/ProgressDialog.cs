using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using AppShell;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// A sheet on a window that shows a message over a view (a progress bar) while a job runs, with a cancel
    /// button and optional other buttons. <see cref="ShowNotification"/> completes with the value of the button
    /// clicked (cancel: the default value, and <see cref="CancellationTokenSource"/> is cancelled), or with the
    /// default value when the job closes the sheet by <see cref="CloseOtherThanButtonClick"/>.
    /// </summary>
    public class ProgressDialog<T>
    {
        private readonly NSWindow parent;
        private readonly NSView accessory;
        private readonly NSTextField messageLabel;
        private readonly NSWindow sheet;
        private readonly NSView content;
        private TaskCompletionSource<T> result;
        private int closed;

        public ProgressDialog(NSWindow parent, NSView accessory, string message)
        {
            this.parent = parent;
            this.accessory = accessory;
            var height = 70 + (accessory?.Frame.Height ?? 0);
            content = new NSView(new CGRect(0, 0, 360, height + 40));
            messageLabel = NSTextField.CreateLabel(message ?? string.Empty);
            messageLabel.Frame = new CGRect(20, content.Frame.Height - 34, 320, 18);
            content.AddSubview(messageLabel);
            if (accessory != null)
            {
                accessory.SetFrameOrigin(new CGPoint(20, 52));
                content.AddSubview(accessory);
            }
            sheet = new NSWindow(content.Frame, NSWindowStyle.Titled, NSBackingStore.Buffered, false) { ContentView = content };
        }

        public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>The cancellation of the dialog (obfuscated name).</summary>
        public CancellationTokenSource A() => CancellationTokenSource;

        /// <summary>The message shown over the progress view.</summary>
        public string Message
        {
            get => messageLabel.StringValue;
            set => messageLabel.StringValue = value ?? string.Empty;
        }

        public void A(string message) => Message = message;

        public NSWindow GetSheet() => sheet;

        public NSView GetAccessory() => accessory;

        /// <summary>Shows the sheet with a cancel button (when cancelable) and the other buttons.</summary>
        public Task<T> ShowNotification(string cancelTitle, bool cancelable, ActionButton<T>[] buttons)
        {
            result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            nfloat x = 260;
            if (cancelable)
            {
                var cancel = new NSButton(new CGRect(x, 12, 80, 28)) { Title = cancelTitle ?? string.Empty };
                cancel.Activated += (s, e) =>
                {
                    CancellationTokenSource.Cancel();
                    Finish(default(T));
                };
                content.AddSubview(cancel);
                x -= 90;
            }
            foreach (var button in buttons ?? Array.Empty<ActionButton<T>>())
            {
                var choice = button;
                var view = new NSButton(new CGRect(x, 12, 80, 28)) { Title = choice.Title ?? string.Empty };
                view.Activated += (s, e) => Finish(choice.Value);
                content.AddSubview(view);
                x -= 90;
            }
            if (parent != null)
                parent.BeginSheet(sheet, null);
            else
                sheet.MakeKeyAndOrderFront(null);
            return result.Task;
        }

        public Task<T> A(string cancelTitle, bool cancelable, ActionButton<T>[] buttons) => ShowNotification(cancelTitle, cancelable, buttons);

        /// <summary>The job is done: closes the sheet without a button click.</summary>
        public void CloseOtherThanButtonClick() => Finish(default(T));

        private void Finish(T value)
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;
            if (parent != null && sheet.SheetParent == parent)
                parent.EndSheet(sheet);
            sheet.Close();
            result?.TrySetResult(value);
        }
    }
}
