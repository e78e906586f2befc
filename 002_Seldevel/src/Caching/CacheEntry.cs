using System;

namespace Caching
{
    /// <summary>
    /// One aggregated entry of a collector's aggregation store (App.Networking.DataValidator): the
    /// samples of one host over one bucket of time, reduced to counts and latency figures.
    /// </summary>
    public class CacheEntry
    {
        public CacheEntry()
        {
        }

        public CacheEntry(int hostId, DateTime startTime, TimeSpan duration)
        {
            HostID = hostId;
            StartTime = startTime;
            Duration = duration;
        }

        public int HostID { get; set; }

        public DateTime StartTime { get; set; }

        public TimeSpan Duration { get; set; }

        /// <summary>Samples that got an answer.</summary>
        public int SampleCount { get; set; }

        /// <summary>Samples that were lost.</summary>
        public int LostCount { get; set; }

        public float MinLatency { get; set; }

        public float AverageLatency { get; set; }

        public float MaxLatency { get; set; }

        public DateTime EndTime => StartTime + Duration;

        public DateTime GetStartTime() => StartTime;

        public TimeSpan GetDuration() => Duration;

        public DateTime GetEndTime() => EndTime;

        public bool Overlaps(DateTime start, DateTime end) => StartTime < end && EndTime > start;
    }
}
