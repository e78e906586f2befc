using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    public class AlertConditionConfig
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string ConditionType { get; set; }

        public JObject ConfigData { get; set; }
    }
}
