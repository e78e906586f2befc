namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The answer to CerebroTempAccountCreationRequestMessage.
    /// </summary>
    public class CerebroAccountCreationResponseMessage
    {
        public bool Successful { get; set; }

        public string ConfigUrl { get; set; }
    }
}
