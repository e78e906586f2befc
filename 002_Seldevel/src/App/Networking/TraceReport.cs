using System;

namespace App.Networking
{
    /// <summary>
    /// A scheduled trace: when it is due (Clock2 ticks), whose it is, what starts it
    /// (Events.TraceSession.StartTraceAsync), the trace interval, the hop count, whether the trace
    /// includes the current moment, and the time after which the report is stale.
    /// </summary>
    public class TraceReport
    {
        private bool includeCurrent;
        private ScheduledHandler handler;
        private string collectorId;
        private TimeSpan interval;
        private int hops;
        private long dueTicks;
        private DateTime expires;

        public bool IncludeCurrent => includeCurrent;
        public ScheduledHandler Handler => handler;
        public string CollectorID => collectorId;
        public TimeSpan Interval => interval;
        public int Hops => hops;
        public long DueTicks => dueTicks;
        public DateTime Expires => expires;

        public void A(bool value) => includeCurrent = value;
        public void A(ScheduledHandler value) => handler = value;
        public void A(string value) => collectorId = value;
        public void A(TimeSpan value) => interval = value;
        public void A(int value) => hops = value;

        /// <summary>Sets when the report is due, in Clock2 ticks.</summary>
        public void A(long value) => dueTicks = value;

        /// <summary>When the report is due, in Clock2 ticks.</summary>
        public long A() => dueTicks;

        public void A(DateTime value) => expires = value;
    }
}
