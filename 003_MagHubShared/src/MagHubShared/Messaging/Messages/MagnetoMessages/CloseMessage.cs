namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    public class CloseMessage
    {
        public long SentinelID { get; set; }

        public byte[] SessionID { get; set; }
    }
}
