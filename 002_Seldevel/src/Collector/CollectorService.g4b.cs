using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Model;

namespace Collector
{
    public partial class CollectorService
    {
        /// <summary>Set while the collector's sample sets are being aggregated.</summary>
        private volatile bool isActive;

        public bool IsActive => this.isActive;

        public void SetActive(bool active) => this.isActive = active;

        public string SessionId => this.sessionId;

        /// <summary>Adds the collector's target host (the service-side entry point to RegisterHostAsync).</summary>
        internal Task RegisterTargetHostAsync(string hostName, IPAddress ipAddress, string hostKey) => this.RegisterHostAsync(hostName, ipAddress, hostKey);

        /// <summary>
        /// This cloud-connect session's sync position: <paramref name="persistedEnd"/> is the end of the
        /// stored data, the newest sample time and sample-set id come from the collector itself.
        /// </summary>
        public Task<ICloudConnectSessionInfo> RequestCloudSessionAsync(DateTime persistedEnd)
        {
            var sampleSets = this.Profile().D();
            ICloudConnectSessionInfo info = new CloudConnectSessionInfo
            {
                OriginalTarget = this.OriginalTarget,
                LastSampleSetPersistedDateTime = persistedEnd,
                LastSampleSetCollectedDateTime = this.LastSeenTime(),
                SessionUniqueID = this.HostName(),
                HubSessionID = this.HubSentinelID,
                LastSampleSetDbId = sampleSets.Any() ? sampleSets.Max(kvp => kvp.Value.Id) : 0L,
                Status = this.Mode,
            };
            return Task.FromResult(info);
        }
    }
}
