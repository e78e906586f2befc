namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The beta the client takes part in has ended.
    /// </summary>
    public class BetaEndedMessage
    {
        public string Message { get; set; }
    }
}
