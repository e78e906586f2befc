using System;

namespace SharedWebAPI.Models
{
    /// <summary>One graph point: the bucket's time and its latency, loss and jitter.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DataPoint
    {
        public DateTime Time { get; set; }
        public double PeriodSeconds { get; set; }
        public float Latency { get; set; }
        public float LatencyMinimum { get; set; }
        public float LatencyMaximum { get; set; }
        public float Jitter { get; set; }
        public int LatencyCount { get; set; }
        public int LostPacketCount { get; set; }
        public bool IsStartTrace { get; set; }
    }
}
