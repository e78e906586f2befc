using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace AppShell
{
    /// <summary>
    /// Asks the user for a file to open: an open panel with the allowed extensions and a title.
    /// Completes with the chosen path; Cancel throws <see cref="OperationCanceledException"/>, which
    /// the callers treat as "nothing to do".
    /// </summary>
    public class UserFileDialog
    {
        private readonly string[] extensions;
        private readonly string title;
        private readonly bool canChooseDirectories;
        private readonly bool canChooseFiles;
        private readonly string directory;

        public UserFileDialog(string[] extensions, string title, bool canChooseDirectories, bool canChooseFiles, string directory)
        {
            this.extensions = extensions ?? Array.Empty<string>();
            this.title = title ?? string.Empty;
            this.canChooseDirectories = canChooseDirectories;
            this.canChooseFiles = canChooseFiles;
            this.directory = directory;
        }

        public Task<string> ShowAsync()
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                try
                {
                    var panel = NSOpenPanel.OpenPanel;
                    panel.Title = title;
                    panel.AllowedFileTypes = Array.ConvertAll(extensions, e => e?.TrimStart('.'));
                    panel.CanChooseDirectories = canChooseDirectories;
                    panel.CanChooseFiles = canChooseFiles;
                    panel.AllowsMultipleSelection = false;
                    if (!string.IsNullOrEmpty(directory))
                        panel.DirectoryUrl = NSUrl.FromFilename(directory);
                    if (panel.RunModal() != 1 || panel.Url == null)
                    {
                        result.TrySetCanceled();
                        return;
                    }
                    result.TrySetResult(panel.Url.Path);
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
            });
            return result.Task;
        }
    }
}
