using System;
using System.Collections.Generic;

namespace Seldevel.Persistence
{
    /// <summary>A summary of a squad and its hosts.</summary>
    public class SquadSummary : ISquadSummary
    {
        public int DbID { get; set; }

        public bool IsAllTargets { get; set; }

        public Guid Guid { get; set; }

        public int SquadDbID { get; set; }

        public string Description { get; set; }

        public List<ISquadSummaryEntry> Entries { get; set; } = new List<ISquadSummaryEntry>();
    }
}
