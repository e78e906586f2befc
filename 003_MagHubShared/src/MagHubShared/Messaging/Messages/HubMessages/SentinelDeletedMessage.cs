namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub deleted a sentinel (this client, or one of a Magneto's sentinels).
    /// </summary>
    public class SentinelDeletedMessage
    {
        public long SentinelID { get; set; }

        public string SentinelUniqueID { get; set; }
    }
}
