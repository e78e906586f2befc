using MagHubShared.SessionSyncState;

namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// A session registered at the hub with the sync state the hub holds for it.
    /// </summary>
    public class CerebroSessionSyncRequest
    {
        public string SessionUniqueID { get; set; }

        public long HubSessionID { get; set; }

        public long SentinelID { get; set; }

        public SentinelSessionSyncState SyncState { get; set; }
    }
}
