using Seldevel.Settings;

namespace SharedWebAPI.Models
{
    /// <summary>A configuration's display settings as the web grid and graphs use them.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DisplaySettingsDTO
    {
        public string ConfigurationID { get; set; }
        public string ConfigurationName { get; set; }
        public int LatencyLevelWarn { get; set; }
        public int LatencyLevelCritical { get; set; }
        public double ScaleSampleTimesMS { get; set; }

        public DisplaySettingsDTO()
        {
        }

        public DisplaySettingsDTO(DisplaySettings settings)
        {
            if (settings == null)
                return;
            ConfigurationID = settings.BaseConfiguration?.ID;
            ConfigurationName = settings.BaseConfiguration?.Name;
            LatencyLevelWarn = settings.LatencyLevelWarn;
            LatencyLevelCritical = settings.LatencyLevelCritical;
            ScaleSampleTimesMS = settings.ScaleSampleTimesMS;
        }
    }
}
