using System;
using System.Collections.Generic;
using CacheEntries;
using Seldevel.Common;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// A summary window's layout as a workspace saves it: which summary (or all targets), the targets with their
    /// time-graph flag, the frame, split, columns, trace interval (ms) and graph periods (focus -1/-2: automatic).
    /// </summary>
    public class SummaryWindowDetails
    {
        public string SummaryUniqueID { get; set; }

        public bool IsAllTargets { get; set; }

        public List<SummaryHostDetails> Items { get; set; } = new List<SummaryHostDetails>();

        public SeldevelRect WindowPosition { get; set; }

        public float SplitterBarLocation { get; set; }

        public ColumnStateSet ColumnDisplayStates { get; set; }

        public double TraceInterval { get; set; }

        public TimeSpan TimeGraphViewPeriod { get; set; }

        public double FocusPeriod { get; set; }

        /// <summary>False for a window that was hidden when saved; restore skips it.</summary>
        public bool IsVisible { get; set; } = true;
    }

    /// <summary>One target of a saved summary window.</summary>
    public class SummaryHostDetails
    {
        public int HostID { get; set; }

        public string SessionID { get; set; }

        public bool ShowTimeGraph { get; set; }
    }
}
