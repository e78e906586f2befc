namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// The answer to HubMessages.SidekickTargetLookupMessage: the devices found, as JSON.
    /// </summary>
    public class SidekickTargetLookupResultMessage
    {
        public string SpecialName { get; set; }

        public string LndDevices { get; set; }
    }
}
