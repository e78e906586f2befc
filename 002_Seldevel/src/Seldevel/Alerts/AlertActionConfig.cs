using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    /// <summary>
    /// A stored alert action: its type, name, settings (JSON) and the condition states that fire it.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AlertActionConfig
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string ActionType { get; set; }

        public JObject ConfigData { get; set; } = new JObject();

        public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.OnStartFailing;
    }
}
