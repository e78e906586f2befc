using System;

namespace Seldevel.Persistence
{
    /// <summary>A squad: the set of sessions and summaries that were open together.</summary>
    public class Squad : ISquad
    {
        public int DbID { get; set; }

        public Guid Guid { get; set; }

        public DateTime CreatedTimestamp { get; set; }

        public string Description { get; set; }

        public bool IsCurrentlyRunning { get; set; }

        public bool IsNewlyCreated { get; set; }

        /// <summary>A squad can be deleted unless it is the one running.</summary>
        public bool Deletable => !IsCurrentlyRunning;

        /// <summary>True while the squad still has the name it was created with.</summary>
        public bool HasDefaultDescription { get; set; }

        public bool IsSentinelSquad { get; set; }
    }
}
