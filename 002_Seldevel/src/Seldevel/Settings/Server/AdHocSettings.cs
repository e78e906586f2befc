using System.Reflection;

namespace Seldevel.Settings.Server
{
    /// <summary>
    /// Ad-hoc (not yet stored) sessions: whether new traces start ad hoc, and whether an ad-hoc
    /// trace is stored once it has run PersistTimeThresholdMinutes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AdHocSettings : SettingsBase
    {
        [Setting(true)]
        public bool StartNewSessionsAdHocMode { get; set; }

        [Setting(true)]
        public bool PersistAdHocsOverTime { get; set; }

        [Setting(10)]
        public int PersistTimeThresholdMinutes { get; set; }
    }
}
