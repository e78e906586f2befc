namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks a sentinel to start local network discovery with the given protocols; answered by LndRequestAcceptedMessage with the same RequestGuid.
    /// </summary>
    public class LndRequestMessage
    {
        public long SentinelID { get; set; }

        public string MagnetoUniqueID { get; set; }

        public string RequestGuid { get; set; }

        public bool UseProtocolArp { get; set; }

        public bool UseProtocolSsdp { get; set; }

        public bool UseProtocolSubnetPing { get; set; }

        public bool UseProtocolZeroconf { get; set; }
    }
}
