namespace App.Common
{
    using System;
    using Seldevel.Controller;

    /// <summary>
    /// The tracker as the trace and summary windows use it (there called AxisTickCalculator): the host's graph
    /// line label, its active and selected flags, its hop number and the shown time range.
    /// </summary>
    public partial class HostLatencyTracker
    {
        private string label = string.Empty;
        private bool active = true;
        private bool selected;
        private int hopNumber;

        /// <summary>The collector the tracker reads from.</summary>
        public ICollector GetCollector() => Collector;

        /// <summary>The label shown for the host's graph line.</summary>
        public string GetLabel() => label;

        /// <summary>Sets the label shown for the host's graph line.</summary>
        public void SetLabel(string value)
        {
            label = value ?? string.Empty;
        }

        /// <summary>Whether the tracker is active (loading and showing data).</summary>
        public bool IsActive() => active;

        /// <summary>Turns the tracker on or off; a change is reported through ActiveChanged.</summary>
        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                ActiveChanged?.Invoke(value);
            }
        }

        /// <summary>Whether the host's graph line belongs to the selected rows.</summary>
        public bool IsSelected() => selected;

        /// <summary>Marks the host's graph line as belonging (or not) to the selected rows.</summary>
        public void A(bool value)
        {
            if (selected != value)
            {
                selected = value;
                RaiseRefreshed();
            }
        }

        /// <summary>The hop number of the host on the route.</summary>
        public int GetHopNumber() => hopNumber;

        /// <summary>Sets the hop number of the host on the route.</summary>
        public void A(int hop)
        {
            hopNumber = hop;
        }

        /// <summary>Moves the end of the shown window to <paramref name="end"/>, keeping the span.</summary>
        public void SetEndTime(DateTime end)
        {
            DisplayTime = end;
        }

        /// <summary>Moves the start of the shown window to <paramref name="start"/>, keeping the end.</summary>
        public void SetStartTime(DateTime start)
        {
            TimeSpan span = DisplayTime - start;
            if (span > TimeSpan.Zero)
            {
                HistoryStoredSpan = span;
            }
        }
    }
}
