using System.Collections.Generic;

namespace Seldevel.Alerts
{
    public class AlertConfig
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int ConditionID { get; set; }

        public List<int> ActionIDs { get; set; } = new List<int>();
    }
}
