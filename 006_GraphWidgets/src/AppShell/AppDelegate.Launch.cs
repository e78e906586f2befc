/*
 * The launch's smaller steps and the other names the AppDelegate partials reach them by: the
 * launch flag, the activity token held while the application runs, the window and server steps
 * run after the launch (and on quit), the handling of a file opened from the Finder, and the
 * DelegateCache predicates handed out by the window code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using Seldevel.Controller;
using TraceWindows;
using TraceWindowController = GraphWidgets.TraceWindowController;

namespace AppShell
{
    public partial class AppDelegate
    {
        /// <summary>
        /// Cleared when RunLaunchAsync starts and set when it has run to its end (the windows are
        /// restored and the ping server answers).
        /// </summary>
        public bool LaunchFinished { get; private set; }

        /// <summary>Whether the launch has run to its end (reopen from the Dock waits for it).</summary>
        bool i() => LaunchFinished;

        /// <summary>The activity token held while the application runs (BeginActivityIfNeeded).</summary>
        static NSObject I() => AppObject;

        /// <summary>Keeps the activity token WillTerminate ends.</summary>
        static void A(NSObject activity) => AppObject = activity;

        /// <summary>Runs <paramref name="onTerminate"/> when the application terminates (WillTerminate).</summary>
        public static void C(Action onTerminate) => ReadyNotified += onTerminate;

        /// <summary>The server the windows talk to: the in-process one or the helper service's.</summary>
        public static IPingServer GetClient() => PingServer;

        /// <summary>The server's cloud connect (sentinel, MagHub) side.</summary>
        public static IPingServer CloudConnectController() => PingServer;

        /// <summary>Reconciles the stored client configurations with the server's (InitializeApplication).</summary>
        static void t() => Instance?.SyncConfigurations();

        /// <summary>Opens a new trace window, within the licence's window count.</summary>
        internal static Task<TraceWindowController> CreateTraceWindowAsync() => GetOrCreateTraceWindowAsync();

        /// <summary>Re-reads the server's features after its connection or cloud state changed and re-initialises.</summary>
        Task ReconnectAsync() => RefreshServerFeaturesAsync();

        /// <summary>
        /// A file handed over by the Finder (trace, image, workspace), processed on the main thread
        /// once the launch has finished (OpenFile waits for pendingOpenFile).
        /// </summary>
        void HandleOpenedFileAsync(string path)
        {
            var context = new OpenFileContext();
            context.Owner = this;
            context.Path = path;
            BeginInvokeOnMainThread(context.ProcessPathAsync);
        }

        /// <summary>
        /// The launch's last step and the step on quit while the helper service runs the server:
        /// the service's ad-hoc sessions (those no window keeps) are closed; at launch the windows
        /// of the running workspace are restored, else the service's collector sessions, else one
        /// new trace window opens.
        /// </summary>
        async Task RunBackgroundTasksAsync()
        {
            if (PingServer == null)
                return;

            if (IsConnectedToService())
                await CloseAdHocSessionsAsync();

            if (LaunchFinished || isTerminating)
                return;

            await RunAsync(true);
            if (RegisteredItems.Count == 0)
                await RestoreCollectorSessionsAsync();
        }

        sealed partial class DelegateCache
        {
            /// <summary>A trace window that can take a new target: its view model is not busy.</summary>
            internal bool IsReusableTraceWindow(TraceWindowController controller) => IsTraceWindowIdle(controller);

            /// <summary>The squad list changed: the windows of the running squad's workspace are opened.</summary>
            internal async void RefreshWindowsAsync()
            {
                try
                {
                    await RunAsync(false);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowErrorDialog(ex);
                }
            }
        }
    }
}
