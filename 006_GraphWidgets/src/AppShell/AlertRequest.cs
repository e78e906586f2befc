using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;

namespace AppShell
{
    /// <summary>
    /// Asks the user where to save a file: a save panel with a title, a suggested name and the allowed
    /// extensions. Completes with the chosen path (with an allowed extension); Cancel throws
    /// <see cref="OperationCanceledException"/>, which the callers treat as "nothing to do".
    /// </summary>
    public class AlertRequest
    {
        private readonly string title;
        private readonly string defaultName;
        private readonly string[] extensions;

        public AlertRequest(string title, string defaultName, string[] extensions)
        {
            this.title = title ?? string.Empty;
            this.defaultName = defaultName ?? string.Empty;
            this.extensions = (extensions ?? Array.Empty<string>()).Where(e => !string.IsNullOrEmpty(e)).Select(e => e.TrimStart('.')).ToArray();
        }

        public Task<string> ShowAsync()
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                try
                {
                    var panel = NSSavePanel.SavePanel;
                    panel.Title = title;
                    panel.NameFieldStringValue = defaultName;
                    panel.AllowedFileTypes = extensions;
                    panel.CanCreateDirectories = true;
                    if (panel.RunModal() != 1 || panel.Url == null)
                    {
                        result.TrySetCanceled();
                        return;
                    }
                    result.TrySetResult(WithExtension(panel.Url.Path));
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
            });
            return result.Task;
        }

        public Task<string> a() => ShowAsync();

        public Task<string> RunModalAsync() => ShowAsync();

        private string WithExtension(string path)
        {
            if (extensions.Length == 0)
                return path;
            var extension = Path.GetExtension(path).TrimStart('.');
            if (extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)))
                return path;
            return path + "." + extensions[0];
        }
    }
}
