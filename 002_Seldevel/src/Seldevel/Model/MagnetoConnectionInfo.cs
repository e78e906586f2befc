using MagHubClient;

namespace Seldevel.Model
{
    /// <summary>The state of this instance's link to the hub as a Magneto (cloud) server.</summary>
    public class MagnetoConnectionInfo : IMagnetoConnectionInfo
    {
        public MagHubClientConnectionState ConnectionState { get; set; }

        public int OpenMagnetoSessions { get; set; }

        public string LastConnectionErrorMessage { get; set; }

        public string MagnetoUniqueId { get; set; }
    }
}
