/*
 * Quality scoring settings: three factors for latency, packet loss and jitter, and warning and bad
 * score thresholds. It also holds three Int32 windows for sampling, dropout and the time ignored
 * after missing data.
 */
using System;
using MessagePack;
using ProtoBuf;
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    /// <summary>
    /// Quality calculation settings.
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IQualityDefPS
    {
        [Member(1)]
        Int32 Id { get; set; }

        [Member(2)]
        String Name { get; set; }

        /// <summary>
        /// All three factors share QualityMetricFactorPS, each with a tolerance and good and bad
        /// multiples.
        /// </summary>
        [Member(3)]
        QualityMetricFactorPS LatencyFactor { get; set; }

        [Member(4)]
        QualityMetricFactorPS PacketLossFactor { get; set; }

        [Member(5)]
        QualityMetricFactorPS JitterFactor { get; set; }

        [Member(6)]
        float WarningScore { get; set; }

        [Member(7)]
        float BadScore { get; set; }

        /// <summary>
        /// Length of the sampling window used during calculation.
        /// </summary>
        [Member(8)]
        Int32 SampleSizeMsec { get; set; }

        [Member(9)]
        Int32 DropoutSizeMsec { get; set; }

        [Member(10)]
        Int32 IgnoreTimeAfterNoDataMsec { get; set; }
    }
}
