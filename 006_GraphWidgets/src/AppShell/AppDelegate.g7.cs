/*
 * The names the trace windows reach AppDelegate's services by when they build a trace view model
 * or import data: the general settings, the column definitions of a trace grid, the ping server as
 * the maker of progress reports and the holder of the default configuration, and whether the
 * running copy is the App Store one.
 */
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace AppShell
{
    public partial class AppDelegate
    {
        /// <summary>The general settings of the client settings (the trace view model's persistence options).</summary>
        public static GeneralSettings GetPersistence() => GetGeneralSettings;

        /// <summary>The columns of a single-target trace grid for the current licence mode.</summary>
        public static CacheEntries.RecordConfiguration GetTraceProcessor()
        {
            IPingServer server = PingServer;
            CacheEntries.RecordConfiguration config = CacheEntries.RecordConfiguration.Create(GridType.SingleTarget, CurrentLicense.EffectiveMode, server.IsMagnetoEnabled(), null);
            config.StatDefinitions = new CacheEntries.HostInfo(server.GetAllHostStatDefs());
            return config;
        }

        /// <summary>The ping server, as the maker of progress reports of an import.</summary>
        public static IPingServer PersistenceFactory() => PingServer;

        /// <summary>The ping server, as the holder of the default configuration.</summary>
        public static IPingServer ConfigurationDefaults() => PingServer;

        /// <summary>The alert system (the alert log reads its entries from it).</summary>
        public static Seldevel.Alerts.IAlertSystem C() => AlertSystem;

        /// <summary>Whether the running copy is the App Store one (its licence comes from the App Store).</summary>
        public static bool IsAppStoreBuild() => CurrentLicense != null && CurrentLicense.B() == EntitlementSource.AppStore;
    }
}
