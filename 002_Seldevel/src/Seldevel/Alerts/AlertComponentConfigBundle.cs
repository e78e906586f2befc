using System.Collections.Generic;

namespace Seldevel.Alerts
{
    /// <summary>
    /// An alert with its condition and actions, saved and loaded together.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AlertComponentConfigBundle
    {
        public AlertConfig AlertConfig { get; set; } = new AlertConfig();

        public AlertConditionConfig ConditionConfig { get; set; } = new AlertConditionConfig();

        public List<AlertActionConfig> ActionConfigs { get; set; } = new List<AlertActionConfig>();
    }
}
