using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;

namespace AppShell
{
    /// <summary>
    /// The handlers behind the commands the application registers with its ping server at launch
    /// (<see cref="ServerCommands"/>): each runs its work on the main thread and completes when it is done.
    /// </summary>
    public partial class AppDelegate
    {
        private static Task OnMainThreadAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>();
            NSApplication.SharedApplication.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await work();
                    done.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    done.TrySetException(ex);
                }
            });
            return done.Task;
        }

        /// <summary>The front window's graph is saved as a PNG image to <paramref name="path"/>.</summary>
        private static Task HandleExportCommand(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            return OnMainThreadAsync(async () =>
            {
                var window = F().FirstOrDefault();
                if (window == null)
                    return;
                using (var output = File.Create(path))
                    await TraceImageExporter.ExportPngAsync(window, output);
            });
        }

        /// <summary>The windows reload their content; the status item follows.</summary>
        private static Task HandleRefreshCommand()
        {
            return OnMainThreadAsync(() =>
            {
                foreach (var window in F().ToList())
                    window.Reload();
                StatusBarController.Refresh();
                return Task.CompletedTask;
            });
        }

        /// <summary>The history of targets entered is cleared and saved.</summary>
        private static Task HandleClearCommand()
        {
            return OnMainThreadAsync(() =>
            {
                var settings = Platform2;
                if (settings != null)
                {
                    settings.TargetHistoryList.Clear();
                    SaveSettings();
                }
                return Task.CompletedTask;
            });
        }

        /// <summary>All windows close.</summary>
        private static Task HandleCloseCommand()
        {
            return OnMainThreadAsync(() =>
            {
                CloseAllWindows();
                return Task.CompletedTask;
            });
        }

        /// <summary>The windows are hidden (leaving the status item) or shown again, as the status item's command does.</summary>
        private static Task HandleToggleCommand()
        {
            return OnMainThreadAsync(() =>
            {
                if (!IsDockIconShown())
                {
                    foreach (var window in F())
                        window.Window.OrderOut(Instance);
                    SetDockIconVisible(true);
                }
                else
                    ShowAllWindows();
                return Task.CompletedTask;
            });
        }

        /// <summary>The windows close and one new trace window opens.</summary>
        private static Task HandleResetCommand()
        {
            return OnMainThreadAsync(async () =>
            {
                CloseAllWindows();
                await GetOrCreateTraceWindowAsync();
            });
        }
    }
}
