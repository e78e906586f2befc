/*
 * How the application reaches its server (in this process, or the helper service over its
 * connection), and the setters of the cloud feature flags RefreshServerFeaturesAsync and the
 * helper connection read from the server.
 */
namespace AppShell
{
    public partial class AppDelegate
    {
        private static bool isFullyConnected;

        /// <summary>
        /// Set once the services are in place: true when they are the helper service's (reached
        /// over its connection), false when the server runs in this process.
        /// </summary>
        public static void SetFullyConnected(bool connectedToService) => isFullyConnected = connectedToService;

        /// <summary>True when the application works with the helper service rather than an in-process server.</summary>
        public static bool IsConnectedToService() => isFullyConnected;

        public static bool J() => isFullyConnected;

        /// <summary>The sentinel (cloud agent) feature of the server.</summary>
        public void SetSentinelEnabled(bool enabled) => AgentEnabledFlag = enabled;

        /// <summary>The Magneto (cloud connect) feature of the server.</summary>
        public void SetMagnetoEnabled(bool enabled) => MagnetoEnabledFlag2 = enabled;
    }
}
