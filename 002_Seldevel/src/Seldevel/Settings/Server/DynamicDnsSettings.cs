using System.Reflection;

namespace Seldevel.Settings.Server
{
    /// <summary>
    /// What a trace does when its target's name resolves to a new address: UpdateMode is the
    /// engine's DynamicDnsMode value new traces start with, CreateComment adds a timeline comment.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class DynamicDnsSettings : SettingsBase
    {
        [Setting(0)]
        public int UpdateMode { get; set; }

        [Setting(true)]
        public bool CreateComment { get; set; }
    }
}
