using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// The windows' side of a configuration: the shared part plus how its graphs are shown.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ClientConfiguration : BaseConfiguration
    {
        private DisplaySettings displaySettings;

        public ClientConfiguration()
        {
            DisplaySettings = DisplaySettings.GetDefaults();
        }

        public ClientConfiguration(SharedConfiguration shared) : this()
        {
            Shared = shared;
        }

        /// <summary>
        /// The display settings read their latency levels through BaseConfiguration, which is this
        /// configuration until a caller points it at the engine's.
        /// </summary>
        public DisplaySettings DisplaySettings
        {
            get { return displaySettings; }
            set
            {
                displaySettings = value ?? DisplaySettings.GetDefaults();
                if (displaySettings.BaseConfiguration == null)
                {
                    displaySettings.BaseConfiguration = this;
                }
            }
        }
    }
}
