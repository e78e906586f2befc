using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// What the windows store: the general settings, one ClientConfiguration per engine
    /// configuration, and the saved layouts.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ClientSettings : SettingsBase
    {
        private GeneralSettings general = new GeneralSettings();
        private List<ClientConfiguration> configurations = new List<ClientConfiguration>();
        private List<LayoutInfo> layouts = new List<LayoutInfo>();

        public GeneralSettings General { get => general; set => general = value ?? new GeneralSettings(); }

        public List<ClientConfiguration> Configurations { get => configurations; set => configurations = value ?? new List<ClientConfiguration>(); }

        public List<LayoutInfo> Layouts { get => layouts; set => layouts = value ?? new List<LayoutInfo>(); }
    }
}
