using MagHubShared.Data_Transfer_Objects;

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks the hub to register an agent (or only to return its config link).
    /// </summary>
    public class CerebroAgentRegistrationRequestMessage
    {
        public bool GetLinkOnly { get; set; }

        public string LicenseKey { get; set; }

        public string MachineID { get; set; }

        public Platform Platform { get; set; }

        public string RegistrationIdentifier { get; set; }

        public MagHubConfigMode GetLinkForTargetClientMode { get; set; }

        public MagHubConfigMode clientMode { get; set; }
    }
}
