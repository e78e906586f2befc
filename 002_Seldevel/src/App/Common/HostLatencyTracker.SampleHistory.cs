namespace App.Common
{
    using System;
    using System.Collections.Generic;
    using Seldevel.Settings;

    /// <summary>
    /// The tracker as the macOS latency graph (001 LatencyGraph) reads it, where it is called SampleHistory:
    /// short names for the window, the graph points, the latency axis and the time labels.
    /// </summary>
    public partial class HostLatencyTracker
    {
        /// <summary>The start of the loaded history (the first bucket), or the window start when nothing is loaded.</summary>
        public DateTime L()
        {
            DateTime windowStart = GetWindowStart();
            long first = lastState.FirstLoadedTicks;
            if (first <= 0L || first > DateTime.MaxValue.Ticks)
            {
                return windowStart;
            }
            DateTime firstLoaded = new DateTime(first, DateTimeKind.Utc);
            return firstLoaded < windowStart ? firstLoaded : windowStart;
        }

        /// <summary>The end of the history: the deadline (now while following), or the window end if later.</summary>
        public DateTime l()
        {
            return Deadline > DisplayTime ? Deadline : DisplayTime;
        }

        /// <summary>The start of the shown window.</summary>
        public DateTime k() => GetWindowStart();

        /// <summary>The end of the shown window (its right edge).</summary>
        public DateTime I() => DisplayTime;

        /// <summary>The ticks of one graph point.</summary>
        public long m() => GetDivisionTicks();

        /// <summary>The latency (ms) at the top of the graph.</summary>
        public float N() => ResolveSampleRate();

        /// <summary>The length of the shown window.</summary>
        public TimeSpan h() => HistoryStoredSpan;

        /// <summary>The graph points of the shown window.</summary>
        public GraphPoint[] s() => BuildGraphPoints();

        /// <summary>The latency axis for a graph of the given height.</summary>
        public AxisScale A(DisplaySettings displaySettings, float height) => BuildAxisScale(displaySettings, height);

        /// <summary>The time labels of the shown window.</summary>
        public TimeScale A() => GetTimeScale();

        /// <summary>The time labels of the shown window.</summary>
        public TimeScale GetTimeScale() => new TimeScale(GetWindowStart(), DisplayTime);

        public partial class AxisScale
        {
            /// <summary>The y positions of the grid lines.</summary>
            public List<float> GetPositions() => Ticks ?? new List<float>();

            /// <summary>The latency (ms) between two grid lines.</summary>
            public float GetInterval() => Step;

            /// <summary>The y positions of the grid lines.</summary>
            public List<float> A() => GetPositions();

            /// <summary>The number format of the grid line labels.</summary>
            public string B() => Format;

            /// <summary>The latency (ms) between two grid lines.</summary>
            public float a() => Step;
        }
    }
}
