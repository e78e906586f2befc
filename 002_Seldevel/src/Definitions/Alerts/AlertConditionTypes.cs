using Seldevel.Alerts.Conditions;

namespace Definitions.Alerts
{
    /// <summary>
    /// Condition type ids (a condition's TypeID, stored as its configuration's ConditionType).
    /// </summary>
    public static class AlertConditionTypes
    {
        public const string Route = nameof(RouteChangedCondition);

        public const string RouteHasIP = nameof(RouteHasIPCondition);

        public const string Timer = nameof(TimerCondition);
    }
}
