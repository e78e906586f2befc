using System.Reflection;

namespace Seldevel.Settings.Server
{
    /// <summary>
    /// The cloud hub link: whether this engine runs as a sentinel agent, the config URL it was
    /// linked with (and the last one removed), its agent name and link ID.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class CloudServerSettings : SettingsBase
    {
        [Setting(false)]
        public bool IsSentinelClient { get; set; }

        [Setting("")]
        public string SentinelConfigProtocolUrl { get; set; }

        [Setting("")]
        public string DeletedSentinelConfigProtocolUrl { get; set; }

        [Setting("")]
        public string AgentName { get; set; }

        [Setting("")]
        public string AgentLinkID { get; set; }

        /// <summary>Message-handling threads of the hub client; null lets the client choose.</summary>
        public int? MaghubMessageServicerThreadCount { get; set; }
    }
}
