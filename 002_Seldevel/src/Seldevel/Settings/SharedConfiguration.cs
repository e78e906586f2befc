using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// The part of a configuration both the engine and the windows read: its description and the
    /// latency levels (ms) at which a value shows as warning and as critical.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SharedConfiguration : SettingsBase, ISharedSettings
    {
        [Setting("")]
        public string Description { get; set; }

        [Setting(200)]
        public int LatencyLevelWarn { get; set; }

        [Setting(500)]
        public int LatencyLevelCritical { get; set; }
    }
}
