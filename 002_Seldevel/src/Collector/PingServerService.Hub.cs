using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using App.Networking;
using Seldevel.Controller;
using Seldevel.PacketGenerator;

namespace Collector
{
    /// <summary>
    /// The cloud hub service of the ping server: created by the owner with the packet generators
    /// and the client details, its callbacks joined to the server's collector creation, sidekick
    /// lookup and session sync, and started only when cloud connect is set up in the settings.
    /// </summary>
    public partial class PingServerService
    {
        private CacheEntries.DnsResolver dnsResolver;

        /// <summary>The resolver the server's lookups (targets, hub addresses) share.</summary>
        private CacheEntries.DnsResolver GetDnsResolver() => dnsResolver ?? (dnsResolver = new Apple.Interop.AsyncDnsResolver());

        /// <summary>Creates the hub service (once); it connects nowhere until <see cref="StartHubService"/>.</summary>
        public MagHubService CreateHubService(List<PacketGenInfo> packetGenerators, Func<MagHubShared.Data_Transfer_Objects.IClientInfo> clientDetails)
        {
            if (hubService != null)
                return hubService;
            hubService = new MagHubService(GetDnsResolver(), packetGenerators ?? new List<PacketGenInfo>(), settingStorage, settingStorage,
                OpenHubCollectorAsync, null, clientDetails, LookupSidekickTargetAsync, null, SetConfigID);
            hubService.GetCollectorByHubSessionId = FindCollectorByHubSessionId;
            return hubService;
        }

        /// <summary>Cloud connect is set up: this instance is a sentinel or has an agent link.</summary>
        public bool IsCloudConnectConfigured()
        {
            var cloud = settingStorage.GetServerSettings().CloudServerSettings;
            return cloud != null && (cloud.IsSentinelClient || !string.IsNullOrEmpty(cloud.AgentLinkID));
        }

        /// <summary>Connects the hub clients the settings name.</summary>
        public void StartHubService()
        {
            hubService?.UpdateMagHubClients(true);
        }

        private CollectorService FindCollectorByHubSessionId(long hubSessionId)
        {
            var filter = new CollectorIdFilter { Id = hubSessionId };
            return activeCollectors.FirstOrDefault(filter.Matches).Value;
        }

        /// <summary>A collector the hub asks for (a Magneto or sentinel trace), started by the server.</summary>
        private Task<CollectorService> OpenHubCollectorAsync(string sessionId, IPAddress address, string targetAddress, string addressText,
            TimeSpan interval, string configId, long dbId, CollectorMode mode, string sessionKey, string sentinelUniqueId,
            long sentinelId, bool enabled, long limit)
        {
            return StartCollectorAsync(mode, targetAddress, address, addressText ?? address?.ToString() ?? string.Empty, sessionId, sentinelId,
                sessionKey, sentinelUniqueId, dbId, configId, interval, limit, enabled);
        }
    }
}
