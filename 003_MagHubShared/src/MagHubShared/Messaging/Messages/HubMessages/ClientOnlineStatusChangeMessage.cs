namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// A sentinel of this Magneto went on or off line.
    /// </summary>
    public class ClientOnlineStatusChangeMessage
    {
        public string ClientUniqueID { get; set; }

        public bool IsOnline { get; set; }
    }
}
