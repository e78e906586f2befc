using System.Reflection;
using Newtonsoft.Json;

namespace Seldevel.Settings
{
    /// <summary>
    /// A named configuration with its ID and the settings shared between engine and windows.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class BaseConfiguration : SettingsBase, IBaseConfiguration
    {
        private SharedConfiguration shared = new SharedConfiguration();

        [Setting("")]
        public string Name { get; set; }

        [Setting("")]
        public string ID { get; set; }

        /// <summary>
        /// Stored as a SharedConfiguration; another ISharedSettings assigned here is copied into one.
        /// </summary>
        [JsonProperty(nameof(Shared))]
        public SharedConfiguration SharedSettings
        {
            get { return shared; }
            set { shared = value ?? new SharedConfiguration(); }
        }

        [JsonIgnore]
        public ISharedSettings Shared
        {
            get { return shared; }
            set
            {
                if (value == null || value is SharedConfiguration)
                {
                    SharedSettings = (SharedConfiguration)value;
                    return;
                }
                SharedSettings = new SharedConfiguration
                {
                    Description = value.Description,
                    LatencyLevelWarn = value.LatencyLevelWarn,
                    LatencyLevelCritical = value.LatencyLevelCritical
                };
            }
        }
    }
}
