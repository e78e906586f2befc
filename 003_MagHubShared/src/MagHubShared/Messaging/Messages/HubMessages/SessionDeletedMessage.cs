namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub deleted a session.
    /// </summary>
    public class SessionDeletedMessage
    {
        public long SessionID { get; set; }

        public long SentinelID { get; set; }
    }
}
