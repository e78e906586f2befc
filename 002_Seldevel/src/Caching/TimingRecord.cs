using System;

namespace Caching
{
    /// <summary>
    /// A batch of one host's samples being reduced to an aggregation entry
    /// (App.Networking.DataValidator.CreateBatch): latencies are added one by one, lost samples
    /// counted, and the result taken as a <see cref="CacheEntry"/> of the bucket's length.
    /// </summary>
    public class TimingRecord
    {
        private double latencySum;

        public TimingRecord(int hostId, DateTime startTime)
        {
            HostID = hostId;
            StartTime = startTime;
            MinLatency = float.MaxValue;
            MaxLatency = float.MinValue;
        }

        public int HostID { get; }

        public DateTime StartTime { get; }

        public int SampleCount { get; private set; }

        public int LostCount { get; private set; }

        public float MinLatency { get; private set; }

        public float MaxLatency { get; private set; }

        public float AverageLatency => SampleCount == 0 ? 0f : (float)(latencySum / SampleCount);

        /// <summary>Adds one answered sample's latency (ms).</summary>
        public void AddLatency(float latency)
        {
            SampleCount++;
            latencySum += latency;
            MinLatency = Math.Min(MinLatency, latency);
            MaxLatency = Math.Max(MaxLatency, latency);
        }

        /// <summary>Counts one sample that got no answer.</summary>
        public void AddLost()
        {
            LostCount++;
        }

        public CacheEntry ToCacheEntry(TimeSpan duration)
        {
            return new CacheEntry(HostID, StartTime, duration)
            {
                SampleCount = SampleCount,
                LostCount = LostCount,
                MinLatency = SampleCount == 0 ? 0f : MinLatency,
                MaxLatency = SampleCount == 0 ? 0f : MaxLatency,
                AverageLatency = AverageLatency,
            };
        }
    }
}
