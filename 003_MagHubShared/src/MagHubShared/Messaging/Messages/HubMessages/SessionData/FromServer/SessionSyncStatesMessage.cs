using MagHubShared.SessionSyncState;

namespace MagHubShared.Messaging.Messages.HubMessages.SessionData.FromServer
{
    /// <summary>
    /// The sync states the hub holds for a sentinel's sessions (sent on connect and when a Magneto changes a session).
    /// </summary>
    public class SessionSyncStatesMessage
    {
        public SentinelSessionSyncState[] States { get; set; }
    }
}
