namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// An administrator took over a session.
    /// </summary>
    public class AdminSessionAppropriationMessage
    {
        public long SessionID { get; set; }

        public string SessionUniqueID { get; set; }

        public string AdminName { get; set; }
    }
}
