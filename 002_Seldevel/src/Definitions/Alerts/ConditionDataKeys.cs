using Seldevel.Alerts.Conditions;

namespace Definitions.Alerts
{
    /// <summary>
    /// Names of values in a condition's stored configuration (its [Setting] properties, by name)
    /// that the e-mail data source reads.
    /// </summary>
    public static class ConditionDataKeys
    {
        /// <summary>The length of time, in seconds, the condition looks back over.</summary>
        public const string QuantityKey = nameof(LatencyOverTimeCondition.SecondsToExamine);

        /// <summary>The route a route condition last compared with (a serialized route).</summary>
        public const string PrevRouteKey = "PreviousRoute";
    }
}
