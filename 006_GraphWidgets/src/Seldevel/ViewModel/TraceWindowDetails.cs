using System;
using System.Collections.Generic;
using CacheEntries;
using Seldevel.Common;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// A trace window's layout as a workspace saves it: the session shown, the frame, the grid/graph split, the
    /// column states, the hosts with a time graph and the graph periods. A focus period of -1 or -2 stands for
    /// the two automatic focus modes, otherwise it is in milliseconds.
    /// </summary>
    public class TraceWindowDetails
    {
        public string SessionID { get; set; }

        public SeldevelRect WindowPosition { get; set; }

        public float SplitterBarLocation { get; set; }

        public ColumnStateSet ColumnDisplayStates { get; set; }

        public List<int> TimeGraphHostIDs { get; set; } = new List<int>();

        public TimeSpan TimeGraphViewPeriod { get; set; }

        public double FocusPeriod { get; set; }

        /// <summary>False for a window that was hidden when saved; restore skips it.</summary>
        public bool IsVisible { get; set; } = true;
    }
}
