using System;
using CacheEntries;
using Seldevel.Model;

namespace Seldevel.Entities
{
    /// <summary>
    /// One bucket of a host's time graph: the samples of one period, summed up (average, minimum
    /// and maximum latency, lost packets, jitter) with the route shape of the period.
    /// </summary>
    public class DataPointBucket : IDataPointBucket
    {
        public DataPointBucket()
        {
            FirstLatency = FloatComparer.NoValue;
            LatencyMinimum = float.MaxValue;
            LatencyMaximum = 0f;
        }

        public long Period { get; set; }

        /// <summary>A sample of the bucket starts the trace or follows a gap.</summary>
        public bool IsStartTrace { get; set; }

        /// <summary>The value of the newest sample in the bucket.</summary>
        public float FirstLatency { get; set; }

        public float AverageLatency { get; set; }

        public int LatencyCount { get; set; }

        /// <summary>The host was not on the route of some sample of the bucket.</summary>
        public bool HasNotParticipating { get; set; }

        public int LostPacketCount { get; set; }

        public float Jitter { get; set; }

        /// <summary>The bucket's number, counted back from the end of the range in periods.</summary>
        public int UnitNumber { get; set; }

        public float LatencyMinimum { get; set; }

        public float LatencyMaximum { get; set; }

        public long RouteBitMask { get; set; }

        public short RouteLength { get; set; }

        public float[] RouteHostLatencies { get; set; }

        public short[] RouteHostSentCount { get; set; }

        public short[] RouteHostLostCount { get; set; }

        public bool FirstIsNotParticipating
        {
            get { return FirstLatency == FloatComparer.NoValue; }
        }

        /// <summary>Lost packets as a percentage of the packets sent.</summary>
        public float LostPacketPc
        {
            get
            {
                int sent = LatencyCount + LostPacketCount;
                return sent == 0 ? 0f : LostPacketCount * 100f / sent;
            }
        }

        public bool HasData
        {
            get { return LatencyCount + LostPacketCount > 0; }
        }

        public bool MoreDetailAvailable { get; set; }

        /// <summary>The index of the oldest sample in the bucket (in the list the bucket was built from).</summary>
        public int SampleSetIndexStart { get; set; }

        /// <summary>The index of the newest sample in the bucket.</summary>
        public int SampleSetIndexEnd { get; set; }

        /// <summary>Counts one sample's value: a latency, a lost packet, or the host not taking part.</summary>
        public void AddLatency(float latency)
        {
            if (float.IsNaN(latency) || latency == FloatComparer.NoValue || latency == FloatComparer.GapValue)
            {
                HasNotParticipating |= latency == FloatComparer.NoValue;
                return;
            }
            if (FloatComparer.A(latency))
            {
                LostPacketCount++;
                return;
            }
            AverageLatency = (AverageLatency * LatencyCount + latency) / (LatencyCount + 1);
            LatencyCount++;
            LatencyMinimum = Math.Min(LatencyMinimum, latency);
            LatencyMaximum = Math.Max(LatencyMaximum, latency);
        }
    }
}
