using App.Common;
using Events;
using Seldevel.Controller;
using Seldevel.Model;

namespace Sessions
{
    /// <summary>
    /// One target of a summary: the host, the collector tracing it and the grid row holding its values. The
    /// application reads it as a summary entry (DA: the row, Da: the host, DB: the window's row view).
    /// </summary>
    public class ProxyConnection
    {
        private readonly ICollector collector;

        public ProxyConnection(IHost host, ICollector collector, bool isTargetHost, string configurationName, CollectorStatus status, string sentinelName)
        {
            Host = host;
            this.collector = collector;
            IsSecure = isTargetHost;
            SentinelName = sentinelName;
            Context = new GridRow(0);
            Context.A(collector);
            Context.UpdateHost(0, isTargetHost, host);
            Context.SetConfigurationName(configurationName);
            Context.SetStatus(status);
        }

        public IHost Host { get; }

        /// <summary>True when the host is the collector's target (not an intermediate hop).</summary>
        public bool IsSecure { get; }

        public string SentinelName { get; }

        /// <summary>The row of values shown for this target.</summary>
        public GridRow Context { get; }

        public GridRow DA => Context;

        public IHost Da => Host;

        /// <summary>The view showing the row (set by the window).</summary>
        public object DB { get; set; }

        public ICollector GetCollector() => collector;

        /// <summary>The entry's collector.</summary>
        public ICollector A() => collector;

        /// <summary>The key the window's host settings use with the host id: the collector's id.</summary>
        public string a() => collector.CollectorID;

        /// <summary>The session the entry's collector traces (the trace window to open for it).</summary>
        public string B() => collector.SessionID;

        /// <summary>The traced host (the discovery window compares its address).</summary>
        public IHost Target => Host;

        public string GetCollectorId() => collector.CollectorID;

        public string GetSessionId() => collector.SessionID;

        /// <summary>The key of this entry in the refresh queue: one per collector and host.</summary>
        public string GetSessionKey() => collector.CollectorID + "/" + Host.HostID;
    }
}
