namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// How far the hub has stored one session's data.
    /// </summary>
    public class SentinelSessionDataAck
    {
        public long SessionID { get; set; }

        public string SessionUniqueID { get; set; }

        public long LastSampleSetID { get; set; }
    }
}
