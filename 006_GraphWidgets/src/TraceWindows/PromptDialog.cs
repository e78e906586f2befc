using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;

namespace TraceWindows
{
    /// <summary>
    /// Asks the user for one line of text (a host's new name, a custom column's value): an alert with a text
    /// field, an OK and a Cancel button. The answer says whether OK was chosen and what the field held.
    /// </summary>
    public static class PromptDialog
    {
        public class Result
        {
            public Result(bool confirmed, string value)
            {
                Confirmed = confirmed;
                Value = value;
            }

            public bool Confirmed { get; }

            public string Value { get; }
        }

        public static Task<Result> ShowAsync(string prompt, string okTitle, string cancelTitle, string informativeText, string initialValue)
        {
            var source = new TaskCompletionSource<Result>();
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var field = new NSTextField(new CGRect(0, 0, 260, 24)) { StringValue = initialValue ?? string.Empty };
                    var alert = new NSAlert
                    {
                        MessageText = prompt ?? string.Empty,
                        InformativeText = informativeText ?? string.Empty,
                        AlertStyle = NSAlertStyle.Informational,
                        AccessoryView = field
                    };
                    alert.AddButton(okTitle ?? string.Empty);
                    alert.AddButton(cancelTitle ?? string.Empty);
                    nint response = alert.RunModal();
                    bool confirmed = response == (nint)(long)NSAlertButtonReturn.First;
                    source.SetResult(new Result(confirmed, confirmed ? field.StringValue : initialValue));
                }
                catch (Exception ex)
                {
                    source.SetException(ex);
                }
            });
            return source.Task;
        }
    }
}
