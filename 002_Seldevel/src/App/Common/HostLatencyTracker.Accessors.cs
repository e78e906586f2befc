namespace App.Common
{
    using System;
    using Seldevel.Controller;
    using Seldevel.Model;

    /// <summary>
    /// The tracker as the graph renderer, the sessions, the image alert action and the trace windows read it:
    /// Get/Set accessors over its window, host, hop index, point count, label and data range.
    /// </summary>
    public partial class HostLatencyTracker
    {
        private string label;

        public ICollector GetCollector() => Collector;

        public IHost GetHost() => Host;

        /// <summary>The hop the graph shows (0: the host itself).</summary>
        public int GetHopIndex() => DownstreamResyncRequestLength;

        /// <summary>The time-window controller the tracker follows (the session's), or null.</summary>
        public StateCodes GetState() => GraphSettings as StateCodes;

        public TimeSpan GetWindowDuration() => HistoryStoredSpan;

        public void SetWindowDuration(TimeSpan value) => HistoryStoredSpan = value;

        /// <summary>The newest time of the history (see <see cref="l"/>).</summary>
        public DateTime GetLatestTime() => l();

        /// <summary>The number of graph points (one per pixel of the graph's width).</summary>
        public int GetPointCount() => GraphNumBuckets;

        public void SetPointCount(int value) => GraphNumBuckets = value;

        /// <summary>The graph's width in points: one graph point per point of width.</summary>
        public int Width
        {
            get { return GraphNumBuckets; }
            set { GraphNumBuckets = value; }
        }

        /// <summary>The start of the data range shown (a loaded file or a fixed range).</summary>
        public void SetStartTime(DateTime start)
        {
            GraphSettings.StartTimeForResync = start;
            RaiseRangeChanged();
        }

        /// <summary>The end of the data range shown: also the deadline, the newest time with data.</summary>
        public void SetEndTime(DateTime end)
        {
            GraphSettings.EndTimeDisplay = end;
            Deadline = end;
            RaiseRangeChanged();
        }

        public string GetLabel() => label;

        /// <summary>Sets the label of the graph (the row's label); a change is reported as a host change.</summary>
        public void SetLabel(string value)
        {
            if (label != value)
            {
                label = value;
                HostChanged?.Invoke(DownstreamResyncRequestLength, Host);
            }
        }

        /// <summary>Marks the tracker ready (or not) for a new query.</summary>
        public void SetActive(bool value) => IsReadyForNewQuery = value;
    }
}
