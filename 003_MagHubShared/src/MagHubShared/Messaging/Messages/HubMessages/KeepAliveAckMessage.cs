namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub's echo of a ClientMessages.KeepAliveMessage.
    /// </summary>
    public class KeepAliveAckMessage
    {
        public long SentAt { get; set; }
    }
}
