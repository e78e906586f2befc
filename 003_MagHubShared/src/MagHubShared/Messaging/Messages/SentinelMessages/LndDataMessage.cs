namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// Devices found by a sentinel's local network discovery.
    /// </summary>
    public class LndDataMessage : ILowPriorityMessage
    {
        public long SentinelID { get; set; }

        public string MagnetoUniqueID { get; set; }

        public string RequestGuid { get; set; }

        public string DevicesJson { get; set; }
    }
}
