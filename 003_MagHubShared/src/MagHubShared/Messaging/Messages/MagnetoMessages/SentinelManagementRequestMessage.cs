namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// One request of a Magneto about its sentinels (list, create, delete, rename, reconnect, info, links); answered by HubMessages.SentinelManagementResponseMessage.
    /// </summary>
    public class SentinelManagementRequestMessage
    {
        public string RequestGuid { get; set; }

        public SentinelManagementAction Action { get; set; }

        public long SentinelID { get; set; }

        public string Name { get; set; }

        public string UniqueName { get; set; }

        public bool DeleteSessions { get; set; }

        public string Email { get; set; }

        public string Text { get; set; }
    }
}
