using Seldevel.Controller;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// One host of a summary: the collector it comes from (kept as the item's host name), the host id
    /// in that collector (kept as its port), the collector and the host's events the summary listens to.
    /// </summary>
    public class SummaryItem : ISummaryItem
    {
        private string hostName;
        private int port;
        private int timeout;

        public ICollector Collector { get; private set; }

        public IHostEvents Events { get; private set; }

        public string GetHostName() => hostName;

        public void SetHostName(string value) => hostName = value;

        public int GetPort() => port;

        public void SetPort(int value) => port = value;

        /// <summary>The summary entry's row id in the squad store.</summary>
        public int GetTimeout() => timeout;

        public void SetTimeout(int value) => timeout = value;

        public void SetCollector(ICollector collector) => Collector = collector;

        public void SetEvents(IHostEvents events) => Events = events;

        string ISummaryItem.CollectorID { get => hostName; set => hostName = value; }

        int ISummaryItem.HostID { get => port; set => port = value; }
    }
}
