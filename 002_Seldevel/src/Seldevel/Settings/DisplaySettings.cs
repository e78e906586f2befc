using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Seldevel.Settings
{
    /// <summary>
    /// How latency and loss are drawn. The latency levels come from the configuration these
    /// settings belong to (BaseConfiguration.Shared); without one they use their own values.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public partial class DisplaySettings : SettingsBase
    {
        private int latencyLevelWarn;
        private int latencyLevelCritical;

        [JsonIgnore]
        public BaseConfiguration BaseConfiguration { get; set; }

        [Setting(200)]
        public int LatencyLevelWarn
        {
            get { return BaseConfiguration?.Shared != null ? BaseConfiguration.Shared.LatencyLevelWarn : latencyLevelWarn; }
            set
            {
                latencyLevelWarn = value;
                if (BaseConfiguration?.Shared != null)
                {
                    BaseConfiguration.Shared.LatencyLevelWarn = value;
                }
            }
        }

        [Setting(500)]
        public int LatencyLevelCritical
        {
            get { return BaseConfiguration?.Shared != null ? BaseConfiguration.Shared.LatencyLevelCritical : latencyLevelCritical; }
            set
            {
                latencyLevelCritical = value;
                if (BaseConfiguration?.Shared != null)
                {
                    BaseConfiguration.Shared.LatencyLevelCritical = value;
                }
            }
        }

        /// <summary>Latency (ms) at the top of a graph; 0 scales to the data.</summary>
        [Setting(0)]
        public int ScaleSampleTimesMS { get; set; }

        /// <summary>Loss percentage drawn at full graph height; 0 or less draws no loss.</summary>
        [Setting(30)]
        public int LostPacketPc { get; set; }

        [Setting(true)]
        public bool GraphPacketLoss { get; set; }

        [Setting(true)]
        public bool DrawLineToShowMinMaxRange { get; set; }

        /// <summary>Time span the focus (grid statistics) covers. 600 s.</summary>
        [Setting(600)]
        public TimeSpan FocusPeriod { get; set; }

        /// <summary>Time span a time graph shows. 600 s.</summary>
        [Setting(600)]
        public TimeSpan GraphPeriod { get; set; }

        public static DisplaySettings GetDefaults()
        {
            return new DisplaySettings();
        }

        /// <summary>
        /// Takes every stored value of other; BaseConfiguration stays as it is.
        /// </summary>
        public void CopyFrom(DisplaySettings other)
        {
            if (other == null)
            {
                return;
            }
            PopulateFromJObject(other.SerializeAsJObject());
        }
    }
}
