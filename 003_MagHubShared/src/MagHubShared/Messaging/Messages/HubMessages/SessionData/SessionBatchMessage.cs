using MagHubShared.Messaging.Messages.SentinelMessages;

namespace MagHubShared.Messaging.Messages.HubMessages.SessionData
{
    /// <summary>
    /// A batch of a sentinel's session data that the hub forwards to the Magneto watching that session.
    /// </summary>
    public class SessionBatchMessage : MagHubMessage
    {
        public long HubSessionID { get; set; }

        public BatchUpdateMessage Batch { get; set; }
    }
}
