using System;
using Seldevel.Model;

namespace Collector
{
    /// <summary>The result of one hop of one trace, as TraceSession reports it.</summary>
    public class TraceEventArgs : ITraceEventArgs
    {
        public TraceEventArgs()
        {
        }

        public TraceEventArgs(string collectorID, int hostID, DateTime traceDate)
        {
            CollectorID = collectorID;
            HostID = hostID;
            TraceDate = traceDate;
        }

        public string CollectorID { get; set; }
        public int HostID { get; set; }
        public int HopNumber { get; set; }
        public DateTime TraceDate { get; set; }
        public TimeSpan TraceInterval { get; set; }
        public bool TraceComplete { get; set; }
        public float Latency { get; set; }
        public long TraceNumber { get; set; }
        public int[] RouteHosts { get; set; }

        public void SetThreadId(int hop) { HopNumber = hop; }
        public void SetDuration(TimeSpan interval) { TraceInterval = interval; }
        public void SetIsError(bool complete) { TraceComplete = complete; }
        public void SetRatio(float latency) { Latency = latency; }
        public void SetBytes(long traceNumber) { TraceNumber = traceNumber; }
        public void SetSamples(System.Collections.Generic.IReadOnlyList<int> hostIds) { RouteHosts = hostIds == null ? null : System.Linq.Enumerable.ToArray(hostIds); }
        public int[] GetSamples() { return RouteHosts; }
    }
}
