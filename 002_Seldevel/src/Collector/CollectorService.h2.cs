using Seldevel.Controller;

namespace Collector
{
    /// <summary>The names PingServerService.CollectorSessions reads for its session list.</summary>
    public partial class CollectorService
    {
        /// <summary>The collector's database number, shown before its name.</summary>
        public long CaptureAdapterNumber => this.dbId;
        /// <summary>The target the collector traces.</summary>
        public string CollectorName => this.originalTarget;
        public CollectorMode SessionType => this.mode;
        public bool IsTracingMedia => this.fullRoute;
        public bool IsStarted => this.status == CollectorStatus.Running;
        /// <summary>The hub's sentinel id of the latest start of this collector.</summary>
        public long SentinelSupportTicketIdOfLatestInvocation => this.hubSentinelId;
    }
}
