namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The answer to MagnetoActivationTokenRequestMessage.
    /// </summary>
    public class MagnetoActivationTokenResonseMessage
    {
        public bool Successful { get; set; }

        public string ActivationToken { get; set; }

        public string MagHubConfigUrl { get; set; }
    }
}
