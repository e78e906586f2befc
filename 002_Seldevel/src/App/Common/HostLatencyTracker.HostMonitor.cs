namespace App.Common
{
    using System;
    using Seldevel.Controller;
    using Seldevel.Model;

    /// <summary>
    /// The tracker as HostMonitor calls it: short names for its checks, events, collector, host, key,
    /// scale, hop index, span, window end and deadline.
    /// </summary>
    public partial class HostLatencyTracker
    {
        /// <summary>Sets the check whether the tracker may refresh.</summary>
        public void A(Func<bool> canRefresh) => CanRefreshCheck = canRefresh;

        /// <summary>Sets the check whether the tracker may persist.</summary>
        public void a(Func<bool> canPersist) => CanPersistCheck = canPersist;

        public void A(Events.ErrorHandler handler) => Error += handler;

        public void A(RangeChangedHandler handler) => RangeChanged += handler;

        public void A(NowChangedHandler handler) => NowChanged += handler;

        public void A(Action<HostLatencyTracker> handler) => Opened += handler;

        public void A(Action handler) => Stopped += handler;

        /// <summary>Sets the hop index shown.</summary>
        public void A(int index) => DownstreamResyncRequestLength = index;

        /// <summary>The hop index shown.</summary>
        public int e() => DownstreamResyncRequestLength;

        /// <summary>Marks the tracker ready (or not) for a new query.</summary>
        public void A(bool ready) => IsReadyForNewQuery = ready;

        public ICollector B() => Collector;

        public IHost C() => Host;

        /// <summary>The key of the tracker (collector and host).</summary>
        public string c() => ID;

        /// <summary>The latency (ms) at the top of the graph as last scaled.</summary>
        public float O() => SampleRate;

        /// <summary>Sets the length of the shown window.</summary>
        public void A(TimeSpan span) => HistoryStoredSpan = span;

        /// <summary>Sets the end of the shown window.</summary>
        public void A(DateTime end) => DisplayTime = end;

        /// <summary>Sets the deadline (the newest time with data).</summary>
        public void b(DateTime deadline) => Deadline = deadline;
    }
}
