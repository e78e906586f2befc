namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// A sentinel accepted an LndRequestMessage.
    /// </summary>
    public class LndRequestAcceptedMessage
    {
        public string RequestGuid { get; set; }
    }
}
