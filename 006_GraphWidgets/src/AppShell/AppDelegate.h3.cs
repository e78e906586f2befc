using Seldevel.Controller;

namespace AppShell
{
    public partial class AppDelegate
    {
        /// <summary>The client that answers Magneto (cloud) questions: the ping server connection.</summary>
        internal static IPingServer GetMagnetoClient() => GetPingServer();
    }
}
