namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// A line the hub asks the client to log.
    /// </summary>
    public class LogMessage
    {
        public string Message { get; set; }
    }
}
