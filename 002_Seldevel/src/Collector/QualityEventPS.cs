using System;
using Seldevel.Model;

namespace Collector
{
    /// <summary>A period of a host's samples scored for quality (what the quality evaluators report).</summary>
    public class QualityEventPS : IQualityEventPS
    {
        public float TotalLatency { get; set; }
        public int LatencyCount { get; set; }
        public float TotalJitter { get; set; }
        public int JitterCount { get; set; }
        public int LostPacketCount { get; set; }
        public DateTime StartTime { get; set; }
        public float PeriodSeconds { get; set; }
        public float SampleSizeSeconds { get; set; }
        public float QualityScore { get; set; }
    }

    /// <summary>A period during which a host's quality stayed in one category.</summary>
    public class QualityTransitionPS : IQualityTransitionPS
    {
        public DateTime StartTime { get; set; }
        public float PeriodSeconds { get; set; }
        public QualityCategoryPS Category { get; set; }
    }
}
