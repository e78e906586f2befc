using System;
using Seldevel.Controller;
using Seldevel.Model;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The recent state of a trace (its target over the last <see cref="Window"/>): what a node of
    /// a visual page shows (SelfHostedPingServerService.GetVMforCollector).
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CollectorMetrics
    {
        public static readonly TimeSpan Window = TimeSpan.FromMinutes(5);

        public CollectorMetrics(string sessionID, string name, CollectorStatus status, IDataPointBucket totals)
        {
            SessionID = sessionID;
            Name = name;
            Status = status;
            if (totals != null)
            {
                Samples = totals.LatencyCount + totals.LostPacketCount;
                AverageLatency = totals.LatencyCount > 0 ? totals.AverageLatency : (double?)null;
                PacketLoss = Samples > 0 ? 100.0 * totals.LostPacketCount / Samples : (double?)null;
            }
        }

        public string SessionID { get; }
        public string Name { get; }
        public CollectorStatus Status { get; }
        public int Samples { get; }
        public double? AverageLatency { get; }
        public double? PacketLoss { get; }

        /// <summary>The metric as a page node carries it.</summary>
        public VisualMetric AsVisualMetric()
        {
            return new VisualMetric
            {
                SessionID = SessionID,
                Name = Name,
                IsRunning = Status == CollectorStatus.Running,
                Samples = Samples,
                AverageLatency = AverageLatency,
                PacketLoss = PacketLoss,
            };
        }
    }

    /// <summary>A trace's recent state on a node of a visual page.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class VisualMetric
    {
        public string SessionID { get; set; }
        public string Name { get; set; }
        public bool IsRunning { get; set; }
        public int Samples { get; set; }
        public double? AverageLatency { get; set; }
        public double? PacketLoss { get; set; }
    }
}
