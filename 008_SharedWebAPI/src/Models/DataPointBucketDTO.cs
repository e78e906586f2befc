using System;
using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>A collector's data-point bucket as sent to the web graphs.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DataPointBucketDTO
    {
        public long Period { get; set; }
        public bool IsStartTrace { get; set; }
        public float FirstLatency { get; set; }
        public float AverageLatency { get; set; }
        public int LatencyCount { get; set; }
        public bool HasNotParticipating { get; set; }
        public int LostPacketCount { get; set; }
        public float Jitter { get; set; }
        public int UnitNumber { get; set; }
        public float LatencyMinimum { get; set; }

        public DataPointBucketDTO()
        {
        }

        public DataPointBucketDTO(IDataPointBucket bucket)
        {
            if (bucket == null)
                return;
            Period = bucket.Period;
            IsStartTrace = bucket.IsStartTrace;
            FirstLatency = bucket.FirstLatency;
            AverageLatency = bucket.AverageLatency;
            LatencyCount = bucket.LatencyCount;
            HasNotParticipating = bucket.HasNotParticipating;
            LostPacketCount = bucket.LostPacketCount;
            Jitter = bucket.Jitter;
            UnitNumber = bucket.UnitNumber;
            LatencyMinimum = bucket.LatencyMinimum;
        }

        /// <summary>The bucket's start as a time (Period is its start in ticks).</summary>
        public DateTime Time => new DateTime(Math.Max(0, Math.Min(Period, DateTime.MaxValue.Ticks)), DateTimeKind.Utc);
    }
}
