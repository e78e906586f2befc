using System;

namespace App.Common
{
    /// <summary>
    /// One pixel column of a host's time graph (HostLatencyTracker.BuildGraphPoints): the data of the buckets it
    /// covers, and what is drawn: a latency bar from DisplayValue up to the latency, a gap mark, a loss mark.
    /// The macOS latency graph (001) reads it through the short names (cP, a, A, B, g, h, i).
    /// </summary>
    public class GraphPoint
    {
        private float averageLatency = float.NaN;

        public GraphPoint()
        {
            Reset();
        }

        /// <summary>The slot (x in pixels) of the point in the graph.</summary>
        public int Index { get; set; }

        public bool HasData { get; set; }

        /// <summary>A gap in the trace (a stop, or missing buckets) ends at this point.</summary>
        public bool IsGapStart { get; set; }

        public bool IsNotParticipating { get; set; }

        /// <summary>The average latency (ms); NaN when every packet was lost. Setting it also sets DisplayValue.</summary>
        public float AverageLatency
        {
            get => averageLatency;
            set
            {
                averageLatency = value;
                DisplayValue = value;
                SecondaryValue = value;
            }
        }

        public float Jitter { get; set; }

        public int LatencyCount { get; set; }

        public int LostPacketCount { get; set; }

        public float MinLatency { get; set; }

        public float MaxLatency { get; set; }

        public long RouteBitMask { get; set; }

        public short RouteLength { get; set; }

        public float[] RouteHostLatencies { get; set; }

        public short[] RouteHostSentCount { get; set; }

        public short[] RouteHostLostCount { get; set; }

        /// <summary>The lower end of the latency bar: the latency, lowered to a neighbour's so the bars join.</summary>
        public float DisplayValue { get; set; }

        /// <summary>The same as DisplayValue for the secondary series.</summary>
        public float SecondaryValue { get; set; }

        /// <summary>A neighbour may lower DisplayValue only below this (NaN: no limit).</summary>
        public float DisplayLimit { get; set; }

        /// <summary>A neighbour may lower SecondaryValue only below this (NaN: no limit).</summary>
        public float SecondaryLimit { get; set; }

        /// <summary>The point has samples (answered or lost).</summary>
        public bool IsPresent => HasData && LatencyCount + LostPacketCount > 0;

        public float AverageValue => AverageLatency;

        public float PeakValue => MaxLatency;

        public int RouteCount => RouteLength;

        public bool IsValid => HasData;

        public void Reset()
        {
            Index = -1;
            HasData = false;
            IsGapStart = false;
            IsNotParticipating = false;
            AverageLatency = float.NaN;
            Jitter = float.NaN;
            LatencyCount = 0;
            LostPacketCount = 0;
            MinLatency = float.NaN;
            MaxLatency = float.NaN;
            RouteBitMask = 0L;
            RouteLength = 0;
            RouteHostLatencies = null;
            RouteHostSentCount = null;
            RouteHostLostCount = null;
            DisplayLimit = float.NaN;
            SecondaryLimit = float.NaN;
        }

        /// <summary>The average latency (ms); NaN when every packet was lost.</summary>
        public float GetLatency() => AverageLatency;

        public float GetLowerLatency() => DisplayValue;

        public float GetX() => Index;

        public bool IsGap() => IsGapStart;

        public bool HasLoss() => LostPacketCount > 0;

        /// <summary>Lost packets as a percentage of the packets sent.</summary>
        public float GetLossPercent()
        {
            int sent = LatencyCount + LostPacketCount;
            return sent == 0 ? 0f : 100f * LostPacketCount / sent;
        }

        /// <summary>The point is drawn (IsValid).</summary>
        public bool cP => IsValid;

        /// <summary>The latency (GetLatency).</summary>
        public float a() => GetLatency();

        /// <summary>The x position (GetX).</summary>
        public float A() => GetX();

        /// <summary>The lower end of the bar (GetLowerLatency).</summary>
        public float B() => GetLowerLatency();

        /// <summary>A gap ends here (IsGap).</summary>
        public bool g() => IsGap();

        /// <summary>Packets were lost (HasLoss).</summary>
        public bool h() => HasLoss();

        /// <summary>The loss percentage (GetLossPercent).</summary>
        public float i() => GetLossPercent();
    }
}
