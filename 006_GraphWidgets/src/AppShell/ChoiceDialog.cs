using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;

namespace AppShell
{
    /// <summary>
    /// An alert with a view of its own (a form) and a row of choice buttons plus a cancel button, shown as a
    /// sheet on the window (modal when there is none). The same dialog can be shown again (a form re-shown
    /// until it is valid). Choosing a button completes with its value; cancelling (the cancel button or
    /// <see cref="E"/>) ends the wait with OperationCanceledException.
    /// </summary>
    public class ChoiceDialog<T>
    {
        private readonly NSWindow window;
        private readonly NSView accessoryView;
        private readonly string message;
        private TaskCompletionSource<T> pending;

        public ChoiceDialog(NSWindow window, NSView accessoryView, string message)
        {
            this.window = window;
            this.accessoryView = accessoryView;
            this.message = message;
        }

        /// <summary>The alert shown last.</summary>
        public NSAlert Alert { get; private set; }

        /// <summary>
        /// Shows the dialog with the buttons and the cancel button (first, the default, when cancelIsDefault)
        /// and completes with the chosen button's value.
        /// </summary>
        public Task<T> A(string cancelTitle, bool cancelIsDefault, params ActionButton<T>[] buttons)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending = result;
            var alert = new NSAlert
            {
                MessageText = message ?? string.Empty,
                InformativeText = string.Empty,
                AlertStyle = NSAlertStyle.Informational,
                AccessoryView = accessoryView
            };
            var count = buttons?.Length ?? 0;
            var cancelIndex = cancelIsDefault ? 0 : count;
            for (int i = 0, b = 0; i <= count; i++)
            {
                if (i == cancelIndex)
                    alert.AddButton(cancelTitle);
                else
                    alert.AddButton(buttons[b++].Title);
            }
            Alert = alert;

            void Answer(nint response)
            {
                var index = (int)((long)response - (long)NSAlertButtonReturn.First);
                if (index < 0 || index > count || index == cancelIndex)
                {
                    result.TrySetCanceled();
                    return;
                }
                var buttonIndex = index > cancelIndex ? index - 1 : index;
                result.TrySetResult(buttons[buttonIndex].Value);
            }

            if (window == null)
                Answer(alert.RunModal());
            else
                alert.BeginSheetForResponse(window, Answer);
            return result.Task;
        }

        /// <summary>Cancels the dialog shown (its wait ends with OperationCanceledException).</summary>
        public void E()
        {
            pending?.TrySetCanceled();
            if (window != null && Alert != null)
                window.EndSheet(Alert.Window);
        }
    }
}
