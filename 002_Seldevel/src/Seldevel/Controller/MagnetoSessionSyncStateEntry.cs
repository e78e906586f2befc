/*
 * Plain holder pairing a sidekick's unique ID and sentinel ID with a session ID and that session's
 * sync state. It has no logic or validation, so callers must keep the four values consistent with
 * each other.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Reflection;

namespace Seldevel.Controller
{
    /// <summary>
    /// Utilized to track the sync state details of a magneto sidekick whilst resident
    /// in MagHub.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MagnetoSessionSyncStateEntry
    {
        private string magnetoUniqueID;
        private long sentinelID;

        private MagnetoSessionSyncState sessionSyncState;
        private long sessionID;

        public string MagnetoUniqueID { get => magnetoUniqueID; set => magnetoUniqueID = value; }

        public long SentinelID { get => sentinelID; set => sentinelID = value; }
        public long SessionID { get => sessionID; set => sessionID = value; }

        public MagnetoSessionSyncState SessionSyncState { get => sessionSyncState; set => sessionSyncState = value; }
    }
}
