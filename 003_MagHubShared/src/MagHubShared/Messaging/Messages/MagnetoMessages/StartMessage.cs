namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks the hub to have the sentinel start (resume) tracing one of its sessions.
    /// </summary>
    public class StartMessage
    {
        public long SentinelID { get; set; }

        public byte[] SessionID { get; set; }
    }
}
