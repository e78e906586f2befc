using System;
using System.Threading.Tasks;
using TraceWindows;

namespace AppShell
{
    public partial class AppDelegate
    {
        /// <summary>
        /// The launch step that brings up the services before updates, the licence and command
        /// registration: the helper service's over its connection when the service is installed
        /// and answers, else a server in this process. When neither can be had the launch ends
        /// (the error has been shown) and the application quits.
        /// </summary>
        private static class LaunchCheck
        {
            public static async Task<bool> ShouldQuitAsync()
            {
                var app = Instance;
                if (app == null)
                    return true;

                if (DaemonInstaller.IsPlistInstalled)
                {
                    try
                    {
                        await app.ConnectToCollectorAsync(false);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // The service is installed but doesn't answer: run the server here instead.
                        ExceptionReporter.Instance.ReportSilently(ex);
                    }
                }

                try
                {
                    await app.InitializeServicesAsync();
                    return false;
                }
                catch (Exception ex)
                {
                    var completion = new TaskCompletionSource<bool>();
                    ExceptionReporter.Instance.ShowException(ex, false, null, completion, null);
                    await completion.Task;
                    return true;
                }
            }
        }
    }
}
