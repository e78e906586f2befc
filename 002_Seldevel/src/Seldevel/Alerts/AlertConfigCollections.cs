using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Every stored alert, condition, action and binding, keyed for lookup by the alert system.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AlertConfigCollections
    {
        public ImmutableList<HostMaskAlertBinding> HostMaskAlertBindings { get; set; } = ImmutableList<HostMaskAlertBinding>.Empty;

        /// <summary>Bindings of alerts to hosts of one session, keyed by session id.</summary>
        public ConcurrentDictionary<string, ImmutableList<SessionHostAlertBinding>> SessionHostAlertBindings { get; } =
            new ConcurrentDictionary<string, ImmutableList<SessionHostAlertBinding>>();

        public ConcurrentDictionary<int, AlertConfig> AlertConfigs { get; } = new ConcurrentDictionary<int, AlertConfig>();

        public ConcurrentDictionary<int, AlertConditionConfig> ConditionConfigs { get; } = new ConcurrentDictionary<int, AlertConditionConfig>();

        public ConcurrentDictionary<int, AlertActionConfig> ActionsConfigs { get; } = new ConcurrentDictionary<int, AlertActionConfig>();
    }
}
