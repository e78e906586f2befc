using System;
using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// The time window a host's graph shows: relative to now, or synced to an exact end time
    /// (FinalQueryLimit); the history span kept, and the stored window and deadline of a resync.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class HostOptions
    {
        public SyncMode GraphTimeSelectionMode { get; set; } = SyncMode.RelativeToNow;

        public DateTime FinalQueryLimit { get; set; }

        public DateTime StartTimeForResync { get; set; } = DateTime.MinValue;

        public DateTime EndTimeDisplay { get; set; } = DateTime.MinValue;

        public TimeSpan HistoryStoredSpan { get; set; } = TimeSpan.FromMinutes(10);

        public DateTime WindowEnd { get; set; } = DateTime.MinValue;

        public DateTime Deadline { get; set; } = DateTime.MinValue;

        public bool PersistHistoryRefreshSettings { get; set; }
    }
}
