using System;
using MagHubShared.SessionSyncState;

namespace Seldevel.Controller
{
    /// <summary>
    /// A sentinel session the hub holds but whose local collector could not be opened yet; it
    /// is tried again when the hub next sends the sync states.
    /// </summary>
    public class PendingSession
    {
        public SentinelSessionSyncState SyncState { get; set; }

        public int Attempts { get; set; }

        public DateTime LastAttempt { get; set; }

        public Exception LastError { get; set; }
    }
}
