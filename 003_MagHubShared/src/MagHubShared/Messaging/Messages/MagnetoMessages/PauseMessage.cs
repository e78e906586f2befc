namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    public class PauseMessage
    {
        public long SentinelID { get; set; }

        public byte[] SessionID { get; set; }
    }
}
