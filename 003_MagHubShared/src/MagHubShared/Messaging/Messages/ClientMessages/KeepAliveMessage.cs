namespace MagHubShared.Messaging.Messages.ClientMessages
{
    /// <summary>
    /// Sent by a client every few seconds; the hub answers with HubMessages.KeepAliveAckMessage. A missing answer marks the connection dropped.
    /// </summary>
    public class KeepAliveMessage
    {
        public long SentAt { get; set; }
    }
}
