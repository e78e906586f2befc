/*
 * The setters of AppDelegate's static service holders, and the other names the application reaches
 * them by (the obfuscated accessors and their readable twins). Each name returns the same holder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxdaRex.Mac;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using GraphWidgets;
using TraceWindows;

namespace AppShell
{
    public partial class AppDelegate
    {
        #region Service holders

        public static void SetPingServer(IPingServer server) => PingServer = server;

        public static void SetLicenseService(ILicenseService service) => LicenseService = service;

        public static void SetAlertSystem(Seldevel.Alerts.IAlertSystem alertSystem) => AlertSystem = alertSystem;

        public static void SetScreenService(ScreenService.IScreenService screenService) => ScreenServices2 = screenService;

        public static void SetSettingStorage(SettingStorage storage) => Storage2 = storage;

        public static SettingStorage GetSettingStorage() => Storage2;

        public static void SetPrimaryHolder(HostStatListViewModel holder) => PrimaryHolder2 = holder;

        public static void SetInitialized(bool initialized) => IsInitialized2 = initialized;

        /// <summary>Sets the Mac preferences (the PlatformSettings the settings file keeps).</summary>
        public static void A(PlatformSettings settings) => Platform2 = settings;

        #endregion

        #region Other names of the holders

        // ping server
        public static IPingServer B() => PingServer;
        public static IPingServer GetPingServer() => PingServer;
        public static IPingServer GetController() => PingServer;
        public static IPingServer Controller() => PingServer;

        // licence
        public static ILicense D() => CurrentLicense;
        public static ILicense LicenseStatus() => CurrentLicense;
        public static ILicense LicensedTo() => CurrentLicense;
        public static ILicense GetLicense() => CurrentLicense;
        public static ILicense GetLicensing() => CurrentLicense;
        public static ILicense LicenseState() => CurrentLicense;
        public static ILicense Context() => CurrentLicense;
        public static ILicense License => CurrentLicense;
        public static bool IsSidekickMode() => LicenseService != null && CurrentLicense.IsSidekickMode();

        // licence service
        public static ILicenseService b() => LicenseService;
        public static ILicenseService GetLicenseService() => LicenseService;

        /// <summary>The in-process licence manager; null when the licence service is the helper's.</summary>
        public static Seldevel.Licensing.LicenseManager LicenseManager() => LicenseService as Seldevel.Licensing.LicenseManager;
        public static Seldevel.Licensing.LicenseManager GetLicenseManager() => LicenseService as Seldevel.Licensing.LicenseManager;

        // windows
        public static List<TraceWindowController2> F() => RegisteredItems;
        public static List<TraceWindowController2> GetWindowControllers() => RegisteredItems;
        public static List<TraceWindowController2> WindowList() => RegisteredItems;
        public static ReadOnlyCollection<GraphWidgets.TraceWindowController> f() => RegisteredItemsOfIu;
        public static ReadOnlyCollection<GraphWidgets.TraceWindowController> GetTraceWindows() => RegisteredItemsOfIu;
        public static ReadOnlyCollection<GraphWidgets.TraceWindowController> TraceWindowList() => RegisteredItemsOfIu;
        public static ReadOnlyCollection<ISummaryWindow> G() => RegisteredItemsOfIV;
        public static ReadOnlyCollection<ISummaryWindow> GetSummaryWindows() => RegisteredItemsOfIV;

        // Mac preferences (saved by SaveSettings)
        public static PlatformSettings h() => Platform2;
        public static PlatformSettings H() => Platform2;
        public static PlatformSettings UserSettings() => Platform2;
        public static PlatformSettings Preferences() => Platform2;
        public static PlatformSettings GetGlobalSettings() => Platform2;
        public static PlatformSettings GetSettings() => Platform2;
        public static PlatformSettings MessageTypes() => Platform2;
        public static PlatformSettings Settings => Platform2;

        // settings storage
        public static SettingStorage g() => Storage2;
        public static SettingStorage GetConfigurationStore() => Storage2;
        public static SettingStorage Configurations() => Storage2;

        // the application object and its name
        public static AppDelegate A() => Instance;
        public static AppDelegate GetApplication() => Instance;
        public static AppDelegate GetInstance() => Instance;
        public static AppDelegate GetSharedInstance() => Instance;
        public static string a() => CachedText;
        public static string GetAppName() => CachedText;
        public static string GetApplicationName() => CachedText;

        #endregion
    }
}
