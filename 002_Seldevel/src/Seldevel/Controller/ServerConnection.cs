/*
 * Builds a server connection through the async Create factory from a transport, probing service,
 * license service, alert system and screen service. Create must set the license service before
 * probing, because SetPingServer reads License to build the target and summary grid column
 * definitions. SetPingServer also passes ResetColumnDefs to ColumnDefsFactory.A so the definitions
 * can be rebuilt later. A forced disconnect reported by the transport is passed on through
 * ForcefullyDisconnected.
 */
using System;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace Seldevel.Controller
{
    using Alerts;
    using CacheEntries;
    using Licensing;
    using Model;
    using Remoting;
    using ScreenService;

    [Obfuscation(ApplyToMembers = true)]
    public class ServerConnection
    {
        public IPingServer PingServer { get; private set; }
        public ILicenseService LicenseService { get; private set; }
        public IAlertSystem AlertSystem { get; private set; }
        public IClientTransport Transport { get; private set; }

        public IScreenService ScreenService { get; private set; }

        public event Action ForcefullyDisconnected;

        public HostInfo AllStatDefs { get; private set; }

        /// <summary>
        /// Calls GetCurrent on every read, so the value is never cached.
        /// </summary>
        public ILicense License
        {
            get { return LicenseService.GetCurrent(); }
        }

        /// <summary>
        /// True only when Create was given a non-null transport.
        /// </summary>
        public bool IsRemoting
        {
            get { return Transport != null; }
        }

        public ColumnDefCollection TargetColumnDefs;
        public ColumnDefCollection SummaryColumnDefs;

        /// <summary>
        /// The handler is subscribed before Create assigns Transport, and a null transport leaves
        /// no subscription.
        /// </summary>
        private ServerConnection(IClientTransport transport)
        {
            if (transport != null)
            {
                transport.ConnectionChangedEvent += Transport_ConnectionChangedEvent;
            }
        }

        public static async Task<ServerConnection> Create(Remoting.IClientTransport transport,
                                                     IPingServer pingServer,
                                                     ILicenseService licenseService,
                                                     IAlertSystem alertSystem,
                                                     IScreenService screenService)
        {
            ServerConnection sc = new ServerConnection(transport);
            // This must come before SetPingServer, which reads License through LicenseService.
            sc.LicenseService = licenseService;
            await sc.SetPingServer(pingServer);
            sc.AlertSystem = alertSystem;
            sc.Transport = transport;
            sc.ScreenService = screenService;
            return sc;
        }

        private async Task SetPingServer(IPingServer pingServer)
        {
            PingServer = pingServer;

            // Cleared first so that a null ping server leaves no stat definitions.
            AllStatDefs = null;
            bool isMagnetoEnabled;

            if (PingServer != null)
            {
                var allDefs = PingServer.GetAllHostStatDefs();
                isMagnetoEnabled = await PingServer.IsMagnetoEnabledAsync();
                AllStatDefs = new HostInfo(allDefs);
            }
            else
            {
                isMagnetoEnabled = false;
            }

            // Target definitions are built here with the magneto flag always false, while
            // ResetColumnDefs uses the probing service's current flag.
            TargetColumnDefs = ColumnDefsFactory.A(GridType.SingleTarget, License.EffectiveMode, false, null);
            TargetColumnDefs.CUA = AllStatDefs;

            SummaryColumnDefs = ColumnDefsFactory.A(GridType.Summary, License.EffectiveMode, isMagnetoEnabled, null);
            SummaryColumnDefs.CUA = AllStatDefs;

            ColumnDefsFactory.A(ResetColumnDefs);
        }

        private void ResetColumnDefs()
        {
            // Relies on PingServer being non-null, since it is called without a check.
            bool isMagnetoEnabled = PingServer.IsMagnetoEnabled();

            TargetColumnDefs = ColumnDefsFactory.A(GridType.SingleTarget, License.EffectiveMode, isMagnetoEnabled, null);
            TargetColumnDefs.CUA = AllStatDefs;

            SummaryColumnDefs = ColumnDefsFactory.A(GridType.Summary, License.EffectiveMode, isMagnetoEnabled, null);
            SummaryColumnDefs.CUA = AllStatDefs;
        }

        private void Transport_ConnectionChangedEvent(IClientTransport transport, ConnectionState state)
        {
            // Only the forced-disconnect state is relayed, and all other connection states are
            // ignored.
            if (state == Remoting.ConnectionState.Forcefully_Disconnected &&
                ForcefullyDisconnected != null)
            {
                ForcefullyDisconnected();
            }
        }
    }
}
