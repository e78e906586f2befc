using Seldevel.Controller;

namespace Collector
{
    /// <summary>What the hub is told of one loaded collector.</summary>
    public class CollectorSessionData : ICollectorSessionData
    {
        public string CollectorID { get; set; }

        public string SessionId { get; set; }

        public string CollectorName { get; set; }

        public int SessionType { get; set; }

        public bool IsTracingMedia { get; set; }

        public bool IsStarted { get; set; }

        public long SentinelSupportTicketIdOfLatestInvocation { get; set; }

        string ICollectorSessionData.SessionID { get => SessionId; set => SessionId = value; }
    }
}
