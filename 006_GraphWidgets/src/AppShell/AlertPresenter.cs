using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using TraceWindows;
using Strings = LocalizationResources.Strings;

namespace AppShell
{
    /// <summary>
    /// Shows the application's alerts: modal ones (the answer is returned at once) and sheets on a
    /// window (the answer comes back as a task). Buttons are added in the order given; the chosen
    /// button's value is the answer, and an alert with no buttons gets the single default one.
    /// </summary>
    public static partial class AlertPresenter
    {
        private static NSAlert Create(string title, string message, NSAlertStyle style)
        {
            return new NSAlert
            {
                MessageText = title ?? string.Empty,
                InformativeText = message ?? string.Empty,
                AlertStyle = style
            };
        }

        private static NSAlert Create<T>(string title, string message, NSAlertStyle style, AlertChoice<T>[] choices)
        {
            var alert = Create(title, message, style);
            foreach (var choice in choices ?? Array.Empty<AlertChoice<T>>())
                alert.AddButton(choice.Title);
            return alert;
        }

        /// <summary>The index of the button that gave this response, or -1.</summary>
        private static int ButtonIndex(nint response, int count)
        {
            long index = (long)response - (long)NSAlertButtonReturn.First;
            return index >= 0 && index < count ? (int)index : -1;
        }

        private static T Answer<T>(nint response, AlertChoice<T>[] choices)
        {
            int index = ButtonIndex(response, choices?.Length ?? 0);
            return index < 0 ? default(T) : choices[index].Value;
        }

        #region Modal

        /// <summary>A modal alert with one button per choice; returns the value of the chosen one.</summary>
        public static T Show<T>(string title, string message, NSAlertStyle style, params AlertChoice<T>[] choices)
        {
            var alert = Create(title, message, style, choices);
            return Answer(alert.RunModal(), choices);
        }

        public static T A<T>(string title, string message, NSAlertStyle style, params AlertChoice<T>[] choices)
            => Show(title, message, style, choices);

        public static T ShowAlert<T>(string title, string message, NSAlertStyle style, params AlertChoice<T>[] choices)
            => Show(title, message, style, choices);

        /// <summary>A modal alert whose buttons run their actions; a button without one only dismisses.</summary>
        public static void Show(string message, string title, NSAlertStyle style, params DialogButton[] buttons)
        {
            var alert = Create(title, message, style);
            foreach (var button in buttons ?? Array.Empty<DialogButton>())
                alert.AddButton(button.Title);
            int index = ButtonIndex(alert.RunModal(), buttons?.Length ?? 0);
            var action = index < 0 ? null : buttons[index].Action;
            if (action != null)
                RunAction(action);
        }

        private static async void RunAction(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>A modal alert with the message only.</summary>
        public static void Show(string message, NSAlertStyle style)
        {
            Create(message, string.Empty, style).RunModal();
        }

        /// <summary>A modal information alert with a title and a message.</summary>
        public static void ShowMessage(string title, string message)
        {
            Create(title, message, NSAlertStyle.Informational).RunModal();
        }

        public static void A(string title, string message, NSAlertStyle style)
        {
            Create(title, message, style).RunModal();
        }

        /// <summary>A modal OK/Cancel alert; true when OK is chosen.</summary>
        public static bool Confirm(string title, string message)
        {
            return Show(title, message, NSAlertStyle.Warning,
                AlertChoice<bool>.Create(Strings.DialogOkayButton, true),
                AlertChoice<bool>.Create(Strings.DialogCancelButton, false));
        }

        public static bool A(string title, string message) => Confirm(title, message);

        #endregion

        #region Sheets

        /// <summary>
        /// Shows the alert as a sheet on the window (modal when there is none) and completes with
        /// the chosen value; a cancelled token source completes it with the default value.
        /// </summary>
        private static Task<T> RunSheet<T>(NSWindow window, CancellationTokenSource cancellation, NSAlert alert, AlertChoice<T>[] choices)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (cancellation != null)
            {
                if (cancellation.IsCancellationRequested)
                {
                    result.TrySetResult(default(T));
                    return result.Task;
                }
                cancellation.Token.Register(() => result.TrySetResult(default(T)));
            }

            if (window == null)
            {
                result.TrySetResult(Answer(alert.RunModal(), choices));
            }
            else
            {
                alert.BeginSheetForResponse(window, response => result.TrySetResult(Answer(response, choices)));
            }
            return result.Task;
        }

        public static Task<T> ShowAlertAsync<T>(NSWindow window, CancellationTokenSource cancellation, NSAlertStyle style, string title, string message, params AlertChoice<T>[] choices)
        {
            return RunSheet(window, cancellation, Create(title, message, style, choices), choices);
        }

        public static Task<T> ShowChoiceAsync<T>(NSWindow window, CancellationTokenSource cancellation, NSAlertStyle style, string title, string message, params AlertChoice<T>[] choices)
            => ShowAlertAsync(window, cancellation, style, title, message, choices);

        public static Task<T> A<T>(NSWindow window, CancellationTokenSource cancellation, NSAlertStyle style, string title, string message, params AlertChoice<T>[] choices)
            => ShowAlertAsync(window, cancellation, style, title, message, choices);

        /// <summary>
        /// Shows the sheet only when the token source is still not cancelled after the delay (so a
        /// quick operation shows nothing); cancelled before, it completes with the default value.
        /// </summary>
        public static async Task<T> ShowDelayed<T>(TimeSpan delay, NSWindow window, CancellationTokenSource cancellation, NSAlertStyle style, string title, string message, params AlertChoice<T>[] choices)
        {
            try
            {
                await Task.Delay(delay, cancellation?.Token ?? CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
                return default(T);
            }
            return await ShowAlertAsync(window, cancellation, style, title, message, choices);
        }

        /// <summary>A sheet with a title, a message and the default button.</summary>
        public static Task ShowMessageAsync(NSWindow window, string title, string message, NSAlertStyle style)
        {
            return RunSheet<bool>(window, null, Create(title, message, style), Array.Empty<AlertChoice<bool>>());
        }

        public static Task A(NSWindow window, string title, string message, NSAlertStyle style)
            => ShowMessageAsync(window, title, message, style);

        /// <summary>An OK/Cancel alert on the window; true when OK is chosen.</summary>
        public static bool ShowAlert(NSWindow window, string message)
        {
            var choices = new[]
            {
                AlertChoice<bool>.Create(Strings.DialogOkayButton, true),
                AlertChoice<bool>.Create(Strings.DialogCancelButton, false)
            };
            var alert = Create(message, string.Empty, NSAlertStyle.Warning, choices);
            return Answer(window == null ? alert.RunModal() : alert.RunSheetModal(window), choices);
        }

        /// <summary>An alert on the window with one button; true when it is chosen.</summary>
        public static bool ShowAlert(NSWindow window, string message, string button, NSAlertStyle style)
        {
            var choices = new[] { AlertChoice<bool>.Create(button, true) };
            var alert = Create(message, string.Empty, style, choices);
            return Answer(window == null ? alert.RunModal() : alert.RunSheetModal(window), choices);
        }

        #endregion
    }
}
