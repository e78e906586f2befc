/*
 * Summarizes the ping samples of one period: first, average, min and max latency with a latency
 * count, lost packets, jitter, a unit number and route data. Only the sixteen Member properties
 * are numbered; the calculated ones carry JsonIgnore instead.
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
    public interface IDataPointBucket
    {
        [Member(1)]
        long Period { get; set; }

        [Member(2)]
        Boolean IsStartTrace { get; set; }

        [Member(3)]
        float FirstLatency { get; set; }

        [Member(4)]
        float AverageLatency { get; set; }

        [Member(5)]
        int LatencyCount { get; set; }

        [Member(6)]
        Boolean HasNotParticipating { get; set; }

        [Member(7)]
        int LostPacketCount { get; set; }

        [Member(8)]
        float Jitter { get; set; }

        [Member(9)]
        int UnitNumber { get; set; }

        [Member(10)]
        float LatencyMinimum { get; set; }

        [Member(11)]
        float LatencyMaximum { get; set; }

        #region Richroutes

        [Member(12)]
        long RouteBitMask { get; set; }

        [Member(13)]
        short RouteLength { get; set; }

        /// <summary>
        /// Per-host route values are split across three arrays: float latencies here, and short
        /// sent and lost counts below.
        /// </summary>
        [Member(14)]
        float[] RouteHostLatencies { get; set; }

        [Member(15)]
        short[] RouteHostSentCount { get; set; }

        [Member(16)]
        short[] RouteHostLostCount { get; set; }

        #endregion Richroutes

        #region Calculated

        /// <summary>
        /// Json.NET skips these four members. All are getter-only except MoreDetailAvailable, which
        /// also has a setter.
        /// </summary>
        [JsonIgnore]
        Boolean FirstIsNotParticipating { get; }

        [JsonIgnore]
        float LostPacketPc { get; }

        [JsonIgnore]
        Boolean HasData { get; }

        [JsonIgnore]
        public Boolean MoreDetailAvailable { get; set; }

        #endregion
    }
}
