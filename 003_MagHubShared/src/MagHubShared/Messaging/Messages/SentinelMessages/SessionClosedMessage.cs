namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// A sentinel closed one of its sessions.
    /// </summary>
    public class SessionClosedMessage
    {
        public long HubSessionID { get; set; }

        public string SessionUniqueID { get; set; }
    }
}
