using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>A hop's result in one trace: which collector, host and hop, when, and the latency.</summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ITraceEventArgs
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        int HostID { get; set; }

        [Member(3)]
        int HopNumber { get; set; }

        [Member(4)]
        DateTime TraceDate { get; set; }

        [Member(5)]
        TimeSpan TraceInterval { get; set; }

        [Member(6)]
        bool TraceComplete { get; set; }

        [Member(7)]
        float Latency { get; set; }

        [Member(8)]
        long TraceNumber { get; set; }

        /// <summary>The host ids of the trace's route hop by hop, sent when the route changed (else null).</summary>
        [Member(9)]
        int[] RouteHosts { get; set; }
    }
}
