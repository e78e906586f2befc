using MagHubShared.Data_Transfer_Objects;

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks the hub for an activation token for a Magneto licensed by LicenseKey.
    /// </summary>
    public class MagnetoActivationTokenRequestMessage
    {
        public string LicenseKey { get; set; }

        public string MagnetoName { get; set; }

        public string MachineID { get; set; }

        public MagHubConfigMode clientMode { get; set; }
    }
}
