using System;

namespace Seldevel.Persistence
{
    /// <summary>What the store knows of one stored session: its ids, target, time range and sample count.</summary>
    public class SessionInfo
    {
        public string SessionID { get; set; }

        public long DbId { get; set; }

        public string Target { get; set; }

        public string Title { get; set; }

        public DateTime FirstSampleTime { get; set; }

        public DateTime LastSampleTime { get; set; }

        public long SampleCount { get; set; }

        /// <summary>The session's database file (empty for a session kept in memory).</summary>
        public string FilePath { get; set; }
    }
}
