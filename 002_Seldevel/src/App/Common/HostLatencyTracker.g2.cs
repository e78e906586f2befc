namespace App.Common
{
    using System;
    using Seldevel.Model;

    /// <summary>
    /// The tracker as the trace graph renderer (screenshots and image export) reads it: the shown window,
    /// the hop, the host, the session's time window and the number of graph points.
    /// </summary>
    public partial class HostLatencyTracker
    {
        /// <summary>The length of the shown window.</summary>
        public TimeSpan GetWindowDuration() => HistoryStoredSpan;

        public void SetWindowDuration(TimeSpan value) => HistoryStoredSpan = value;

        /// <summary>The right edge of the shown window (now while following).</summary>
        public DateTime GetLatestTime() => DisplayTime;

        /// <summary>The hop number of the host on the route (0 when it is not a hop of a trace).</summary>
        public int GetHopIndex() => DownstreamResyncRequestLength;

        public IHost GetHost() => Host;

        /// <summary>The session's time window (freeze state and selected range) the tracker was set up with.</summary>
        public StateCodes GetState() => GraphSettings as StateCodes;

        /// <summary>The number of graph points (one per pixel of the graph width).</summary>
        public int GetPointCount() => GraphNumBuckets;

        public void SetPointCount(int value) => GraphNumBuckets = value;
    }
}
