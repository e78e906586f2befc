/*
 * One scored quality period: latency and jitter kept as totals with their own counts rather than
 * averages, a lost packet count, and a start time. It also holds period and sample size as float
 * seconds, and the quality score.
 */
using System;
using Remoting;
using System.Reflection;
using Newtonsoft.Json;
using Seldevel.Controller;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IQualityEventPS
    {
        [Member(1)]
        float TotalLatency { get; set; }
        [Member(2)]
        int LatencyCount { get; set; }
        [Member(3)]
        float TotalJitter { get; set; }
        [Member(4)]
        int JitterCount { get; set; }
        [Member(5)]
        int LostPacketCount { get; set; }
        [Member(6)]
        DateTime StartTime { get; set; }
        [Member(7)]
        float PeriodSeconds { get; set; }
        [Member(8)]
        float SampleSizeSeconds { get; set; }
        [Member(9)]
        float QualityScore { get; set; }
    }
}
