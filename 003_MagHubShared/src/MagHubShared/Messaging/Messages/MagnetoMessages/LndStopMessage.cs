namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks a sentinel to stop the local network discovery started by RequestGuid.
    /// </summary>
    public class LndStopMessage
    {
        public long SentinelID { get; set; }

        public string MagnetoUniqueID { get; set; }

        public string RequestGuid { get; set; }
    }
}
