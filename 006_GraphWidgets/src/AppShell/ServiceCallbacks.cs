using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Controller;
using GraphWidgets;
using Seldevel.Model;
using TraceWindows;

namespace AppShell
{
    // The calls the helper service makes of the application when the application is its client; the
    // application registers one handler of each with the service's ping server (ServerCommands).

    /// <summary>The engine's settings changed: the application reads them again.</summary>
    public delegate Task SettingsChangedHandler();

    /// <summary>A summary's window is shown.</summary>
    public delegate Task<ISummaryWindow> ShowSummaryHandler(ISummary summary, string summaryName);

    /// <summary>A collector is created for a session, in the windows that match it.</summary>
    public delegate Task<ICollector> CreateCollectorHandler(string sessionId, List<TraceWindowController2> matchedWindows);

    /// <summary>A summary's window is opened (with its saved details, if any).</summary>
    public delegate Task<ISummaryWindow> OpenSummaryWindowHandler(string summaryId, Seldevel.ViewModel.SummaryWindowDetails summaryWindow);

    /// <summary>The service reports an error to the user.</summary>
    public delegate void ErrorReportHandler(object sender);

    public partial class AppDelegate
    {
        /// <summary>The helper service's settings changed: its configurations are matched again and the feature menus follow.</summary>
        private Task OnSettingsChangedAsync()
        {
            var done = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() =>
            {
                SyncConfigurations();
                RefreshFeatureMenus();
                done.TrySetResult(true);
            });
            return done.Task;
        }

        /// <summary>The engine's statistic definitions, as the grids read them.</summary>
        private static void SetHostStatCatalog(HostStatCatalog catalog) => SetPrimaryHolder(catalog);
    }
}
