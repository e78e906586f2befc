using System.Threading.Tasks;

namespace Collector
{
    public partial class PingServerService
    {
        /// <summary>After a read failure has closed the sentinel client: brings the client of that sentinel up again
        /// (recreating the hub clients when the current one is gone or belongs to another sentinel).</summary>
        private Task RestartSentinelClientAsync(string sentinelUniqueId)
        {
            var client = hubService?.SentinelClient;
            if (client == null || client.SentinelUniqueID != sentinelUniqueId)
            {
                hubService?.UpdateMagHubClients(true);
                client = hubService?.SentinelClient;
            }
            client?.StartConnectionMaintainer();
            return Task.CompletedTask;
        }
    }
}
