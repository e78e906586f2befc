using System;
using System.Linq;
using Collector;
using Remoting;
using Seldevel.Controller;
using Seldevel.Settings;

namespace e
{
    /// <summary>
    /// The ping server as the application holds it (the server controller creates it in process):
    /// the engine's <see cref="PingServerService"/> plus what the application asks of it directly.
    /// </summary>
    public class ApplicationContext : PingServerService
    {
        public ApplicationContext(IServerTransport transport, SettingStorage settings, Sessions.SessionService store,
            App.Networking.ISessionService sessions, SquadStore squads, Func<Seldevel.Licensing.LicenseStatusMode> licenseStatus,
            PP2ExportInfo exportInfo, Action<Exception> onError, Action shutdownRequested = null)
            : base(transport, settings, store, sessions, squads, licenseStatus, exportInfo, onError, shutdownRequested)
        {
        }

        /// <summary>The hub service, when cloud connect is set up (null otherwise).</summary>
        public MagHubService GetDataIfUnlocked() => HubService;

        /// <summary>A snapshot of the server's state for diagnostics and the web interface.</summary>
        public object GetStatus()
        {
            return new
            {
                Version = GetServerVersion(),
                PersistenceInitialized = IsPersistenceInitialized(),
                Collectors = CollectorCount(),
                RunningCollectors = RunningCollectorCount(),
                Squad = GetRunningSquad()?.Description,
                MagnetoEnabled = IsMagnetoEnabled()
            };
        }
    }
}
