namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The answer to CerebroAgentRegistrationRequestMessage.
    /// </summary>
    public class CerebroAgentRegistrationResponseMessage
    {
        public bool Successful { get; set; }

        public string ConfigUrl { get; set; }
    }
}
