namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// A session's sentinel is offline.
    /// </summary>
    public class NotificationAboutOfflineSentinelMessage
    {
        public bool IsConfigured { get; set; }

        public long SentinelID { get; set; }

        public long SessionID { get; set; }

        public string Message { get; set; }
    }
}
