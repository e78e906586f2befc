using MagHubClient;

namespace Seldevel.Model
{
    /// <summary>The state of this instance's link to the hub as a sentinel (agent).</summary>
    public class SentinelConnectionInfo : ISentinelConnectionInfo
    {
        public MagHubClientConnectionState ConnectionState { get; set; }

        public int OpenSentinelSessions { get; set; }

        public string LastConnectionErrorMessage { get; set; }
    }
}
