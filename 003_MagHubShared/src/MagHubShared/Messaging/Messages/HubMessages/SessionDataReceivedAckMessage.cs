namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub acknowledges data a sentinel sent.
    /// </summary>
    public class SessionDataReceivedAckMessage
    {
        public string SessionID { get; set; }

        public string MsgType { get; set; }

        public SentinelSessionDataAck[] AckedStates { get; set; }
    }
}
