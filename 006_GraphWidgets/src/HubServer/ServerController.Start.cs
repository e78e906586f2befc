/*
 * The start of the server the application holds in process: settings, licence manager, session
 * store, ping server, screens and alert system, in that order, then the packet generators, alert
 * types, cloud hub and web server the rest of ServerController registers and starts.
 */
namespace HubServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading.Tasks;
    using Foundation;
    using Newtonsoft.Json.Linq;
    using Collector;
    using Remoting;
    using ScreenService;
    using Events2;
    using Seldevel.Alerts;
    using Seldevel.Alerts.Actions;
    using Seldevel.Alerts.Conditions;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.Settings;
    using App.Networking;
    using AppShell;
    using GraphWidgets;
    using TraceWindows;
    using c;
    using e;
    using AccentStyle = Caching.ChartType;

    public partial class ServerController
    {
        /// <summary>The collectors whose hosts run alerts, by collector id (kept to detach them on close).</summary>
        private readonly ConcurrentDictionary<string, CollectorService> alertCollectors = new ConcurrentDictionary<string, CollectorService>();

        /// <summary>The session store (005 storage through the session service); the ping server and the alerts share it.</summary>
        private Sessions.SessionService sessionStore;

        /// <summary>
        /// Creates and starts the server. <paramref name="transport"/> null serves it in this process
        /// (the application); the helper service passes the transport its clients connect over.
        /// </summary>
        public async Task StartAsync(IServerTransport transport)
        {
            Settings = new SettingStorage(ApplicationVersion.Current().Persistence(), new ReadResourceFileDelegate(ResourceLoader.Instance.GetStringOrDefault));

            LicenseService = new LicenseManager(Settings.Folder);
            LicenseService.LicenseApplied += OnLicenseChanged;
            LicenseStatusMode mode = GetLicenseStatus();

            LoadPacketGenerators(mode, false);
            MessageTypes.SetGenerators(packetGenerators);
            EnsureValidPingTypes(Settings.GetServerSettings());

            sessionStore = await Sessions.SessionService.OpenAsync(Settings);

            PingServer = new ApplicationContext(transport, Settings, sessionStore, sessionStore, null, GetLicenseStatus,
                new PP2ExportInfo(GetPP2ExportPlatformInfo), ReportServerError);
            PingServer.SettingsChangedEventAsync += OnSettingsChanged;

            Screens = new ScreenServer(transport, NSBundle.MainBundle.ResourcePath);

            Alerts = new AlertSystem(PingServer, LicenseService, sessionStore.GetOptions(), Settings.GetServerSettings().EmailSettings);
            Alerts.ErrorOccurred += ReportServerError;
            Alerts.ClientAlertActionFiredAsync += OnClientAlertActionFiredAsync;
            try
            {
                RegisterAlerts(mode);
                RegisterClientAlerts(mode);
                AlertPackageLoader.RegisterAlertActions(Screens, PingServer, Alerts, LicenseService);
            }
            catch (Exception ex)
            {
                // An alert package that can't be read leaves its type out; the server still runs.
                ReportServerError(ex);
            }
            await Alerts.LoadAsync();
            PingServer.CollectionStatusEventAsync += OnCollectorStatusChangedAsync;

            PingServer.CreateHubService(packetGenerators, GetClientInfo);
            if (PingServer.IsCloudConnectConfigured())
                PingServer.StartHubService();

            StartWebServer();
        }

        /// <summary>The platform the PP2 files and images the server writes are marked with.</summary>
        private void GetPP2ExportPlatformInfo(out string version, out AccentStyle style, out string product, out string extra)
        {
            version = VersionInfo.GetVersionString();
            style = AccentStyle.Mac;
            product = App.StringTables.StringCache.CachedString839();
            extra = string.Empty;
        }

        private void ReportServerError(Exception ex)
        {
            ExceptionReporter.Instance.ReportSilently(ex);
        }

        /// <summary>
        /// The alert types the application performs itself (client side) or that the package list
        /// above leaves out: the tray notification and the quality threshold condition.
        /// </summary>
        private void RegisterClientAlerts(LicenseStatusMode m)
        {
            RegisterAlertAction<TrayNotification>(new TrayNotification().TypeID, alertAction =>
            {
                alertAction.PerformTrayNotification = AlertActionsCallbacks.ShowTrayNotification;
                alertAction.PerformTrayIconChange = AlertActionsCallbacks.SetTrayIconAlert;
            });

            if (m == LicenseStatusMode.PowerUp)
            {
                RegisterAlertCondition<QualityThresholdCondition>(new QualityThresholdCondition().TypeID);
            }
        }

        /// <summary>
        /// A client-side action fired on the server: the application performs it with its own
        /// callbacks (set by the action type's constructor), in the state the server reported.
        /// </summary>
        private async Task OnClientAlertActionFiredAsync(IClientAlertActionEventArgs args)
        {
            if (args?.AlertActionType == null || !Alerts.AlertActions.TryGetValue(args.AlertActionType, out var actionType))
                return;
            try
            {
                var action = actionType.Constructor();
                if (!string.IsNullOrEmpty(args.SerializedAlertAction))
                    action.PopulateFromJObject(JObject.Parse(args.SerializedAlertAction));
                var state = args.ConditionStatePassed ? AlertState.None : AlertState.Action;
                await action.PerformActionAsync(state, args.ConditionStateChanged, args.TraceEventArgs);
            }
            catch (Exception ex)
            {
                ReportServerError(ex);
            }
        }

        /// <summary>Collectors that start run the bound alerts on their hosts; closed ones stop them.</summary>
        private async Task OnCollectorStatusChangedAsync(ICollectorStatusEventArgs args)
        {
            try
            {
                if (args.Action == CollectorAction.Closed || args.NewStatus == CollectorStatus.Closed)
                {
                    if (alertCollectors.TryRemove(args.CollectorID, out var closed))
                        await Alerts.DetachCollectorAsync(closed);
                }
                else
                {
                    await AttachAlertsAsync(args.CollectorID);
                }
            }
            catch (Exception ex)
            {
                ReportServerError(ex);
            }
        }

        private async Task AttachAlertsAsync(string collectorId)
        {
            if (string.IsNullOrEmpty(collectorId) || alertCollectors.ContainsKey(collectorId))
                return;
            if (await PingServer.GetCollectorByIDAsync(collectorId) is CollectorService collector && alertCollectors.TryAdd(collectorId, collector))
                await Alerts.AttachCollectorAsync(collector);
        }
    }
}
