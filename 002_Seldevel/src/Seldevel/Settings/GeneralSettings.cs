using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// Client-wide settings kept in ClientSettings.General.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class GeneralSettings : SettingsBase
    {
        /// <summary>Names of the user's custom grid columns.</summary>
        public List<string> CustomColumnNames { get; set; } = new List<string>();

        /// <summary>Whether a trace window's title names the packet configuration after the target (Pro).</summary>
        public bool IncludeSettingsNameInTargetDesc { get; set; }
    }
}
