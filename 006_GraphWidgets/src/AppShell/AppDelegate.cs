/*
 * Acts as the application delegate and holds the process-wide services, license, settings storage,
 * logger and open trace windows as static properties reached through Instance. The constructor
 * registers the instance and starts exception processing; DidFinishLaunching then starts the
 * launch task. Event handlers from the monitoring engine and hub client either post work to the
 * main thread or update connection flags and raise SettingsChanged. SyncConfigurations reconciles
 * stored client configurations with the engine's list and saves them. HandleFrozenException and
 * CheckExistingInstance handle a crash report passed on the command line and a second running
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using MagHubClient;
using Newtonsoft.Json;
using IxdaRex.Mac;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Settings;
using App.StringTables;
using Callbacks;
using GraphWidgets;
using Panels;
using TraceWindows;
using c;
using D;
using TraceWindowController = GraphWidgets.TraceWindowController;

namespace AppShell
{
    public partial class AppDelegate : NSApplicationDelegate
    {
        #region Declarations
        private const int ACTIVATE_HUB_MAX_RETRY = 2;
        private const float DefaultWindowWidth = 900f;
        private const float DefaultWindowHeight = 700f;

        /// <summary>
        /// Backing field for Instance, set once in the constructor so static callers can reach the
        /// delegate's instance members.
        /// </summary>
        private static AppDelegate Instance2;
        public static AppDelegate Instance { get { return Instance2; } private set { Instance2 = value; } }

        /// <summary>
        /// Exposes the BundleVersion field under this name; both getter and setter go straight to
        /// it.
        /// </summary>
        public static string CachedText { get { return BundleVersion; } private set { BundleVersion = value; } }

        private static IPingServer PingServer2;
        public static IPingServer PingServer { get { return PingServer2; } private set { PingServer2 = value; } }

        private static ILicenseService LicenseService2;
        public static ILicenseService LicenseService { get { return LicenseService2; } private set { LicenseService2 = value; } }

        private static Seldevel.Alerts.IAlertSystem AlertSystem2;
        public static Seldevel.Alerts.IAlertSystem AlertSystem { get { return AlertSystem2; } private set { AlertSystem2 = value; } }

        private static ScreenService.IScreenService ScreenServices;
        public static ScreenService.IScreenService ScreenServices2 { get { return ScreenServices; } private set { ScreenServices = value; } }

        /// <summary>
        /// Calls GetCurrent on every access rather than caching, so callers always see the license
        /// the service currently holds.
        /// </summary>
        public static ILicense CurrentLicense { get { return LicenseService.GetCurrent(); } }

        private static HostStatListViewModel PrimaryHolder;
        public static HostStatListViewModel PrimaryHolder2 { get { return PrimaryHolder; } private set { PrimaryHolder = value; } }

        private static ColumnSet SecondaryHolder2;
        public static ColumnSet SecondaryHolder { get { return SecondaryHolder2; } private set { SecondaryHolder2 = value; } }

        private static ColumnSet TertiaryHolder;
        public static ColumnSet TertiaryHolder2 { get { return TertiaryHolder; } private set { TertiaryHolder = value; } }

        /// <summary>
        /// Shares the same list object as openWindows; adding or removing through either name
        /// changes both.
        /// </summary>
        public static List<TraceWindowController2> RegisteredItems { get { return openWindows; } private set { openWindows = value; } }
        /// <summary>
        /// Returns a filtered snapshot copy, so windows opened or closed later do not show up in a
        /// collection already handed out.
        /// </summary>
        public static ReadOnlyCollection<TraceWindowController> RegisteredItemsOfIu { get { return RegisteredItems.OfType<TraceWindowController>().ToList().AsReadOnly(); } }
        public static ReadOnlyCollection<ISummaryWindow> RegisteredItemsOfIV { get { return RegisteredItems.OfType<ISummaryWindow>().ToList().AsReadOnly(); } }

        private static SettingStorage Storage;
        public static SettingStorage Storage2 { get { return Storage; } private set { Storage = value; } }

        /// <summary>
        /// Fetches client settings from storage on every read; callers that change values must save
        /// them back through Storage2.
        /// </summary>
        public static GeneralSettings GetGeneralSettings { get { return Storage2.GetClientSettings().General; } }

        private static PlatformSettings Platform;
        public static PlatformSettings Platform2 { get { return Platform; } private set { Platform = value; } }

        private static NSObject AppObject2;
        public static NSObject AppObject { get { return AppObject2; } private set { AppObject2 = value; } }

        private static Action ResignActiveHandler;
        /// <summary>
        /// Lock-free subscription: the loop rereads the current delegate and retries the swap
        /// whenever another thread changed it between the read and the CompareExchange, so no
        /// handler is lost. It stores into ResignActiveHandler despite the event's name.
        /// </summary>
        public static event Action StartupCompleted { add
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = ResignActiveHandler;
                    newHandler = (Action)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref ResignActiveHandler, newHandler, oldHandler) != oldHandler);
            } remove
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = ResignActiveHandler;
                    newHandler = (Action)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref ResignActiveHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        private static Action BecomeActiveHandler;
        /// <summary>
        /// Same compare-and-swap subscription pattern, stored in BecomeActiveHandler.
        /// </summary>
        public static event Action ShutdownRequested { add
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = BecomeActiveHandler;
                    newHandler = (Action)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref BecomeActiveHandler, newHandler, oldHandler) != oldHandler);
            } remove
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = BecomeActiveHandler;
                    newHandler = (Action)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref BecomeActiveHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        private static Action TerminateHandler;
        /// <summary>
        /// Same compare-and-swap subscription pattern, stored in TerminateHandler.
        /// </summary>
        public static event Action ReadyNotified { add
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = TerminateHandler;
                    newHandler = (Action)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref TerminateHandler, newHandler, oldHandler) != oldHandler);
            } remove
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = TerminateHandler;
                    newHandler = (Action)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref TerminateHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        private static bool IsInitialized;
        public static bool IsInitialized2 { get { return IsInitialized; } private set { IsInitialized = value; } }

        private static bool IsShuttingDown2;
        public static bool IsShuttingDown { get { return IsShuttingDown2; } private set { IsShuttingDown2 = value; } }

        private static NLog.Logger Log;
        public static NLog.Logger Log2 { get { return Log; } private set { Log = value; } }

        private static DeviceDiscoveryWindowController DeviceDiscoveryWindow2;
        public static DeviceDiscoveryWindowController DeviceDiscoveryWindow { get { return DeviceDiscoveryWindow2; } set { DeviceDiscoveryWindow2 = value; } }

        /// <summary>
        /// Static, so it is shared by every instance rather than kept per delegate.
        /// </summary>
        private static SettingsFile settingsFile;

        private Task Worker;
        /// <summary>
        /// Assigned in DidFinishLaunching and passed, together with pendingOpenFile, to the launch
        /// helper.
        /// </summary>
        private Task<object> LaunchTask;

        private bool AgentEnabledFlag2;
        private bool MagnetoEnabledFlag;
        private MagHubClientConnectionState ConnectionState2;
        private MagHubClientConnectionState SecondaryConnectionState;
        private CloudConnectAgentConfig CloudAgentConfig2;
        private NSAlert FrozenAlert;
        private bool IsCloudPending;
        private bool IsSessionRefused2;
        /// <summary>
        /// Stays open for the life of the process; while it is held, FileShare.None makes another
        /// process's open of the same file fail.
        /// </summary>
        private FileStream LockFile;

        public bool IsAgentEnabled { get { return AgentEnabledFlag; } }
        /// <summary>
        /// True only when enabled and the state reported by MagHubClientConnectionStateExt counts
        /// as connected.
        /// </summary>
        public bool IsAgentConnected { get { return IsAgentEnabled && MagHubClientConnectionStateExt.IsConnected(ConnectionState); } }
        public bool IsMagnetoEnabled { get { return MagnetoEnabledFlag2; } }
        public bool IsMagnetoConnected { get { return IsMagnetoEnabled && MagHubClientConnectionStateExt.IsConnected(SecondaryConnectionState2); } }
        public CloudConnectAgentConfig CloudConfig { get { return CloudAgentConfig; } }

        private bool AgentEnabledFlag { get { return AgentEnabledFlag2; } set { AgentEnabledFlag2 = value; } }
        private bool MagnetoEnabledFlag2 { get { return MagnetoEnabledFlag; } set { MagnetoEnabledFlag = value; } }
        private MagHubClientConnectionState ConnectionState { get { return ConnectionState2; } set { ConnectionState2 = value; } }
        private MagHubClientConnectionState SecondaryConnectionState2 { get { return SecondaryConnectionState; } set { SecondaryConnectionState = value; } }
        private CloudConnectAgentConfig CloudAgentConfig { get { return CloudAgentConfig2; } set { CloudAgentConfig2 = value; } }
        private bool IsSessionRefused { get { return IsSessionRefused2; } set { IsSessionRefused2 = value; } }

        private Action SettingsChanged2;
        /// <summary>
        /// Instance event raised by HandlerConnectStatusChanged; subscribed with the same
        /// compare-and-swap loop as the static events.
        /// </summary>
        public event Action SettingsChanged { add
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = SettingsChanged2;
                    newHandler = (Action)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref SettingsChanged2, newHandler, oldHandler) != oldHandler);
            } remove
            {
                Action oldHandler;
                Action newHandler;
                do
                {
                    oldHandler = SettingsChanged2;
                    newHandler = (Action)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref SettingsChanged2, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Created eagerly so it exists before DidFinishLaunching hands it to the launch helper.
        /// </summary>
        private TaskCompletionSource<object> pendingOpenFile = new TaskCompletionSource<object>();

        #endregion

        #region Init

        public AppDelegate()
        {
            // Set before anything else so the URL handler and exception reporter started below can
            // already reach AppDelegate.Instance.
            Instance = this;

            UrlEventHandler.EnsureInstance();
            ExceptionReporter.Instance.StartProcessing();
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            // The launch task starts here, and the method does not wait for it; DidFinishLaunching
            // returns while it runs.
            LaunchTask = RunLaunchAsync();

            global::A.o.A<object>(LaunchTask, pendingOpenFile);

            // A failure here opens the error dialog instead of letting the exception escape the
            // launch callback.
            try
            {
                DirectoryLocator.D();
            }
            catch (Exception e)
            {
                ExceptionReporter.Instance.ShowErrorDialog(e);
            }
        }

        #endregion Init

        #region Controller

        private void SentinelOfflineOffline(ISentinelOfflineNotificationArgs args)
        {
            // Runs synchronously on the main thread, so the calling engine thread waits until
            // ShowAlert returns.
            var helper = new AlertSheetHelper();
            helper.owner = this;
            helper.notificationArgs = args;
            InvokeOnMainThread(new Action(helper.ShowAlert));
        }

        private void SessionRefusedRefused(ISessionRefusedArgs args)
        {
            var handler = new SessionRefusedHandler();
            handler.owner = this;
            handler.sessionRefusedArgs = args;
            // Returns without showing anything while a refusal is already being handled, so
            // repeated notifications do not stack dialogs. The handler object is built first, but
            // it is unused on this path.
            if (IsSessionRefused)
            {
                return;
            }

            // Choice values are 0, 1 and -1; ShowSessionRefused receives them with their
            // string-table labels.
            handler.choices = new List<AlertChoice<int>>();
            handler.choices.Add(AlertChoice<int>.A(StringCache.GetString018(), 0));
            handler.choices.Add(AlertChoice<int>.A(StringCache.GetString019(), 1));
            handler.choices.Add(AlertChoice<int>.A(StringCache.GetString020(), -1));
            // Posted asynchronously, unlike the offline alert, so the notifying thread is not
            // blocked.
            BeginInvokeOnMainThread(new Action(handler.ShowSessionRefused));
        }

        #endregion Controller

        #region License

        private void ShowLicenseDialogIfNeeded()
        {
            // The welcome window opens for every entitlement source except the App Store.
            if (CurrentLicense.B() != EntitlementSource.AppStore)
            {
                new WelcomeWindow(false).Show();
            }
        }

        #endregion

        public Task HandleUrlRequest(ParsedUrl url)
        {
            // Returns an already completed task; when the source matches, the scan starts later on
            // the main thread, and in every other case the URL is ignored.
            var runner = new ScanHostsRunner();
            runner.Source = url;
            if (runner.Source.B() == StringCache.GetString021())
            {
                BeginInvokeOnMainThread(new Action(runner.Start));
            }
            return Task.CompletedTask;
        }

        private CloudConnectAgentConfig LoadCloudConfigFromStore()
        {
            // The using block disposes the store after A() returns its result, even if A() throws.
            using (If store = new If())
            {
                return store.A();
            }
        }

        private void SyncConfigurations()
        {
            // The closure carries settings and the loop index as fields rather than locals, so its
            // MatchesConfiguration predicate can read the current position.
            var match = new ClientConfigurationMatchClosure();
            match.settings = Storage2.GetClientSettings();
            IBaseConfiguration[] configurations = ((IPingServerSettings)PingServer).GetConfigurations();
            // Without pro mode only one configuration is kept. Example: the engine has 3 and the
            // default ID matches the second, so only the second is kept; if none matches, the
            // first is used.
            if (configurations.Length > 1 && !CurrentLicense.IsProMode())
            {
                var idMatch = new ConfigurationIdClosure();
                idMatch.id = PingServer.GetDefaultConfigID();
                IBaseConfiguration defaultConfiguration = configurations.FirstOrDefault(idMatch.MatchesId) ?? configurations[0];
                configurations = new BaseConfiguration[] { (BaseConfiguration)defaultConfiguration };
            }

            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            // Stored entries with no counterpart in the engine list are dropped.
            for (match.index = match.settings.Configurations.Count - 1; match.index >= 0; match.index--)
            {
                if (configurations.FirstOrDefault(match.MatchesConfiguration) == null)
                {
                    match.settings.Configurations.RemoveAt(match.index);
                }
            }

            // For each engine configuration, either a new client entry is created with the same ID
            // and shared data, or the existing entry gets the engine's shared data and its display
            // settings are pointed at the engine object; the name is copied in both cases.
            for (int i = 0; i < configurations.Length; i++)
            {
                var configurationMatch = new ClientConfigurationClosure();
                configurationMatch.configuration = configurations[i];
                ClientConfiguration clientConfiguration = match.settings.Configurations.FirstOrDefault(configurationMatch.MatchesClientConfiguration);
                if (clientConfiguration == null)
                {
                    clientConfiguration = new ClientConfiguration((SharedConfiguration)configurationMatch.configuration.Shared);
                    ((BaseConfiguration)clientConfiguration).ID = configurationMatch.configuration.ID;
                    match.settings.Configurations.Add(clientConfiguration);
                }
                else
                {
                    ((BaseConfiguration)clientConfiguration).Shared = configurationMatch.configuration.Shared;
                    clientConfiguration.DisplaySettings.BaseConfiguration = (BaseConfiguration)configurationMatch.configuration;
                }
                ((BaseConfiguration)clientConfiguration).Name = configurationMatch.configuration.Name;
            }

            // Saved once, after both passes, so storage never holds a half-reconciled list.
            Storage2.SaveClientSettings(match.settings);
        }

        private bool HandleFrozenException()
        {
            // Returns false only when no frozen-exception argument was given, telling the caller
            // to continue normal startup.
            if (string.IsNullOrEmpty(CommandLineOptions.Instance.HandleFrozenException))
            {
                return false;
            }

            try
            {
                string json;
                string argument = CommandLineOptions.Instance.HandleFrozenException;
                // The argument is either a prefixed file path or base64-encoded UTF-8 JSON.
                if (argument.StartsWith(StringCache.GetString022(), StringComparison.Ordinal))
                {
                    string path = argument.Substring(StringCache.GetString022().Length);
                    json = File.ReadAllText(path);
                    // The temporary file is deleted after reading; a failed delete is ignored so
                    // it cannot stop the report from showing.
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    json = Encoding.UTF8.GetString(Convert.FromBase64String(argument));
                }

                ExceptionBundle bundle = JsonConvert.DeserializeObject<ExceptionBundle>(json);
                int? value = null;
                // The first dictionary holding the key supplies the value and the rest are
                // skipped; if none holds it, value stays null.
                foreach (Dictionary<string, string> data in bundle.ExceptionData)
                {
                    if (data.ContainsKey(StringCache.GetString023()))
                    {
                        value = int.Parse(data[StringCache.GetString023()]);
                        break;
                    }
                }
                ExceptionReporter.Instance.ShowBundle(bundle, false, null, null, value);
            }
            catch (Exception e)
            {
                var frozenException = new UIFrozenException();
                frozenException.Data.Add(StringCache.GetString024(), e);
                ExceptionReporter.Instance.ShowErrorDialog(frozenException);
            }

            // Runs whether or not the report could be read, and the method returns true either
            // way.
            ShowAllWindows();
            return true;
        }

        private Task<bool> CheckExistingInstance()
        {
            var closure = new ActivateAndAlertClosure();
            // With a custom data path the lock file decides: if it can be opened exclusively, no
            // other copy is treated as running. If it cannot, the exception is swallowed and the
            // check falls through to the running-applications scan.
            if (!string.IsNullOrEmpty(CommandLineOptions.Instance.AppDataPath))
            {
                try
                {
                    LockFile = new FileStream(Path.Combine(DirectoryLocator.d(), StringCache.GetString025()), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                    return Task.FromResult(false);
                }
                catch (Exception)
                {
                }
            }

            // Service mode never reports another instance.
            if (CommandLineOptions.Instance.ServiceMode)
            {
                return Task.FromResult(false);
            }

            closure.completion = new TaskCompletionSource<bool>();
            NSRunningApplication[] applications = NSWorkspace.SharedWorkspace.RunningApplications;
            closure.runningApplications = applications.Where(DelegateCache.Instance.IsOtherInstance).ToList();
            if (closure.runningApplications.Count == 0)
            {
                return Task.FromResult(false);
            }

            // The returned task stays pending until the alert shown on the main thread completes
            // closure.completion.
            BeginInvokeOnMainThread(new Action(closure.ShowAlert));
            return closure.completion.Task;
        }

        #region License

        private void LicenseValidationHandler(ILicense license)
        {
            var closure = new LicenseApplyClosure();
            closure.owner = this;
            closure.license = license;
            // Blocks the validating thread until RunAsync returns on the main thread.
            InvokeOnMainThread(new Action(closure.RunAsync));
        }

        #endregion

        #region Events

        private void MagnetoConnectionChanged(IMagnetoClientConnectionChangedArgs e)
        {
            // The state is converted through byte, so only its low 8 bits carry over into
            // MagHubClientConnectionState.
            MagHubClientConnectionState status = (MagHubClientConnectionState)(byte)e.State;
            HandlerConnectStatusChanged(status);
        }

        private void CloudConnectStatusChanged(ICloudConnectStatusChangedArgs e)
        {
            // ReconnectAsync runs on the thread pool, so the status callback returns at once; the
            // task and the LogException callback are handed to A.o.A.
            global::A.o.A(Task.Run(new Func<Task>(ReconnectAsync)), new Action<Exception>(DelegateCache.Instance.LogException));
        }

        private void AgentEnableChanged(IAgentEnablementChangedArgs e)
        {
            // Turning the flag off only clears it; nothing here stops services that were started
            // earlier.
            MagnetoEnabledFlag2 = e.Enabled;
            if (e.Enabled)
            {
                StartAgentServices();
            }
        }

        private void StartAgentServices()
        {
            IN.a().C();
        }

        private void HandlerConnectStatusChanged(MagHubClientConnectionState state)
        {
            // Equal states are ignored, so a repeated notification does not raise SettingsChanged.
            // The null-conditional invoke covers the case with no subscribers.
            if (ConnectionState != state)
            {
                ConnectionState = state;
                SettingsChanged2?.Invoke();
            }
        }

        public void OpenUrl()
        {
            Process.Start(StringCache.GetString026());
        }

        #endregion Events

        #region Sentinel

        private void SquadListHandler(ISquad squad)
        {
            // The squad argument is not read; any squad-list notification queues the same window
            // refresh on the main thread.
            BeginInvokeOnMainThread(new Action(DelegateCache.Instance.RefreshWindowsAsync));
        }

        private void RaiseStatusUpdate()
        {
            // Queued rather than run synchronously, so the caller does not wait for windows to
            // close.
            BeginInvokeOnMainThread(new Action(DelegateCache.Instance.CloseStaleWindows));
        }

        #endregion
    }
}
