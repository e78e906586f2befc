using System;
using System.Net.Http;
using System.Threading.Tasks;
using CacheEntries;
using IxdaRex.Mac;
using Newtonsoft.Json.Linq;
using Seldevel.Model;
using Seldevel.Controller;
using MagHubClient;
using TraceWindows;

namespace AppShell
{
    /// <summary>
    /// The launch's own steps (RunLaunchAsync): the grid models, the cloud feature menus and their
    /// connection states, the services' events once they are set, and the check for a new version at
    /// the endpoint named by <see cref="PlatformSettings.UpdateCheckUrl"/>.
    /// </summary>
    public partial class AppDelegate
    {
        /// <summary>The statistic definitions the grids show (the primary holder).</summary>
        public static HostStatListViewModel HostStatList { get => PrimaryHolder2; private set => PrimaryHolder2 = value; }

        /// <summary>The columns of a trace window's grid.</summary>
        public static ColumnSet TraceGridModel { get => SecondaryHolder; private set => SecondaryHolder = value; }

        /// <summary>The columns of a summary window's grid.</summary>
        public static ColumnSet SummaryGridModel { get => TertiaryHolder2; private set => TertiaryHolder2 = value; }

        /// <summary>Shows or hides the cloud (magneto) commands: the feature flag and the status item follow it.</summary>
        private void EnableMagnetoMenu(bool enabled)
        {
            SetMagnetoEnabled(enabled);
            StatusBarController.Refresh();
        }

        /// <summary>Shows or hides the sentinel (agent) commands.</summary>
        private void EnableSentinelMenu(bool enabled)
        {
            SetSentinelEnabled(enabled);
            StatusBarController.Refresh();
        }

        private void OnMagnetoConnectionStateChanged(MagHubClientConnectionState state)
        {
            HandlerConnectStatusChanged(state);
        }

        private void OnSentinelConnectionStateChanged(MagHubClientConnectionState state)
        {
            if (SecondaryConnectionState2 == state)
                return;
            SecondaryConnectionState2 = state;
            SettingsChanged2?.Invoke();
        }

        /// <summary>The helper service's connection reports the cloud connection's state.</summary>
        private void HandleMagnetoState(MagHubClientConnectionState state) => OnMagnetoConnectionStateChanged(state);

        private PingServerEventHooks serviceHooks;

        /// <summary>
        /// The services are set (in this process or over the helper's connection): the application
        /// follows the cloud connection, the agent's enablement and applied licences from here on.
        /// </summary>
        private void OnServicesReady()
        {
            serviceHooks?.Detach();
            serviceHooks = new PingServerEventHooks(this, PingServer, LicenseService);
        }

        private sealed class PingServerEventHooks
        {
            private readonly AppDelegate owner;
            private readonly Seldevel.Controller.IPingServer server;
            private readonly Seldevel.Licensing.ILicenseService licenses;

            public PingServerEventHooks(AppDelegate owner, Seldevel.Controller.IPingServer server, Seldevel.Licensing.ILicenseService licenses)
            {
                this.owner = owner;
                this.server = server;
                this.licenses = licenses;
                if (server != null)
                {
                    server.MagnetoClientConnectionChanged += owner.MagnetoConnectionChanged;
                    server.CloudConnectEnabled += owner.CloudConnectStatusChanged;
                    server.AgentEnablementChanged += owner.AgentEnableChanged;
                }
                if (licenses != null)
                    licenses.LicenseApplied += owner.LicenseValidationHandler;
            }

            public void Detach()
            {
                if (server != null)
                {
                    server.MagnetoClientConnectionChanged -= owner.MagnetoConnectionChanged;
                    server.CloudConnectEnabled -= owner.CloudConnectStatusChanged;
                    server.AgentEnablementChanged -= owner.AgentEnableChanged;
                }
                if (licenses != null)
                    licenses.LicenseApplied -= owner.LicenseValidationHandler;
            }
        }

        /// <summary>The cloud agent configuration deployed with this installation is applied when it changed.</summary>
        internal Task LoadRemoteDataAsync(bool force) => UpdateCloudConfigAsync();

        /// <summary>The cloud agent configuration deployed with this installation (null when there is none).</summary>
        private CloudConnectAgentConfig GetCloudAgentConfig() => LoadCloudConfigFromStore();

        /// <summary>Whether the engine holds a cloud link (a stored agent configuration with a link).</summary>
        private static bool IsMagnetoConfigured() => !string.IsNullOrEmpty(GetController()?.GetAgentConfigSettings()?.ConfigLinkID);

        /// <summary>
        /// A cloud configuration needs the helper service: the user is asked to install it, and the
        /// application starts again as its client.
        /// </summary>
        private static async void RequestServiceInstall()
        {
            try
            {
                if (await DaemonInstaller.RunInstallAsync(false, true))
                    RelaunchApplication();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Asks the update endpoint for the newest version (a JSON object: <c>version</c>, <c>message</c>
        /// (HTML), <c>downloadUrl</c>, <c>betaExpired</c>) and shows the new-version notice when it is newer
        /// than this build and the user's choice of notices allows it. No endpoint set, no check; a failed
        /// check is logged and the launch goes on.
        /// </summary>
        private static async Task RunAutoUpdateAsync()
        {
            var settings = Platform2;
            var url = settings?.UpdateCheckUrl;
            if (string.IsNullOrWhiteSpace(url))
                return;
            try
            {
                var info = await UpdateCheck.FetchAsync(url);
                if (info == null || !info.ShouldNotify(AppVersion.GetCurrent().Version, settings, DateTime.Now))
                    return;
                Instance?.BeginInvokeOnMainThread(() =>
                    new NewVersionModalController(info.Message, info.DownloadUrl, settings, info.BetaExpired));
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ReportSilently(ex);
            }
        }

        /// <summary>The answer of the update endpoint.</summary>
        internal sealed class UpdateCheck
        {
            public Version Version { get; private set; }
            public string Message { get; private set; }
            public string DownloadUrl { get; private set; }
            public bool BetaExpired { get; private set; }

            public static async Task<UpdateCheck> FetchAsync(string url)
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    var text = await client.GetStringAsync(url);
                    return Parse(text);
                }
            }

            public static UpdateCheck Parse(string json)
            {
                var o = JObject.Parse(json);
                if (!Version.TryParse((string)o["version"] ?? string.Empty, out var version))
                    return null;
                return new UpdateCheck
                {
                    Version = version,
                    Message = (string)o["message"] ?? string.Empty,
                    DownloadUrl = (string)o["downloadUrl"] ?? string.Empty,
                    BetaExpired = (bool?)o["betaExpired"] ?? false,
                };
            }

            /// <summary>
            /// A newer version (or an expired beta) is shown unless the user chose never to be told, or
            /// put the notice off to a later day.
            /// </summary>
            public bool ShouldNotify(Version current, PlatformSettings settings, DateTime now)
            {
                if (BetaExpired)
                    return true;
                if (current != null && Version <= current)
                    return false;
                if (settings.NotifyVersionMethod == NotifyVersionMethod.Never)
                    return false;
                if (settings.NotifyVersionMethod == NotifyVersionMethod.Normal && settings.DelayVersionNotificationTill > now)
                    return false;
                return true;
            }
        }
    }
}
