using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The graph data for one target (or summary) over a time range: points in one or more
    /// resolutions (DataPoints), or the collector's buckets (Points) with the first and most
    /// recent sample times.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DataPointBucketResult
    {
        public string TargetID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DataPoint[] DataPoints { get; set; } = new DataPoint[0];
        public List<DataPointBucketDTO> Points { get; set; } = new List<DataPointBucketDTO>();
        public DateTime? FirstDatapoint { get; set; }
        public DateTime? MostRecentDatapoint { get; set; }

        /// <summary>
        /// Adds a resolution's buckets, as points, to DataPoints. Buckets are bucketed by
        /// <paramref name="periodSeconds"/> from <paramref name="start"/>; a bucket's Period holds
        /// its start in ticks.
        /// </summary>
        public void AddDataPointBuckets(string targetId, double periodSeconds, DateTime start, DateTime end, IEnumerable<IDataPointBucket> buckets)
        {
            TargetID = targetId;
            StartTime = start;
            EndTime = end;
            if (buckets == null)
                return;

            var added = buckets.Where(b => b != null).Select(b => new DataPoint
            {
                Time = new DateTime(Math.Max(0, Math.Min(b.Period, DateTime.MaxValue.Ticks)), DateTimeKind.Utc),
                PeriodSeconds = periodSeconds,
                Latency = b.AverageLatency,
                LatencyMinimum = b.LatencyMinimum,
                LatencyMaximum = b.FirstLatency,
                Jitter = b.Jitter,
                LatencyCount = b.LatencyCount,
                LostPacketCount = b.LostPacketCount,
                IsStartTrace = b.IsStartTrace,
            });
            DataPoints = (DataPoints ?? new DataPoint[0]).Concat(added).OrderBy(p => p.Time).ToArray();
            Points.AddRange(buckets.Where(b => b != null).Select(b => new DataPointBucketDTO(b)));
            if (DataPoints.Length > 0)
            {
                FirstDatapoint = FirstDatapoint == null || DataPoints[0].Time < FirstDatapoint ? DataPoints[0].Time : FirstDatapoint;
                var last = DataPoints[DataPoints.Length - 1].Time;
                MostRecentDatapoint = MostRecentDatapoint == null || last > MostRecentDatapoint ? last : MostRecentDatapoint;
            }
        }
    }
}
