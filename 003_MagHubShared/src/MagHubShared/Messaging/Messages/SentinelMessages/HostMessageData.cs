namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// One host of a session.
    /// </summary>
    public class HostMessageData
    {
        public long ObjectID { get; set; }

        public int HostID { get; set; }

        public string IPAddress { get; set; }

        public string Hostname { get; set; }

        public string Alias { get; set; }
    }
}
