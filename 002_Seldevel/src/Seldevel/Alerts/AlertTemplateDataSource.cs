using System;
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// What an alert action's templates can name: <c>{{AlertName}}</c>, <c>{{Host.PreferredName}}</c>,
    /// <c>{{DestinationHost.FullDisplayName}}</c>, <c>{{Now}}</c> and so on. Subclasses add their own
    /// values (a route, hop latencies, history data).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertTemplateDataSource
    {
        public AlertAction AlertAction { get; set; }

        public ICollector Collector { get; set; }

        /// <summary>The host the alert is on (a hop of the route or the target).</summary>
        public IHost Host { get; set; }

        /// <summary>The target host of the alert's collector.</summary>
        public IHost DestinationHost => Collector?.TargetHost;

        public string AlertName { get; set; }

        public string AgentName { get; set; }

        public int ConditionFailedCount { get; set; }

        public DateTime Now { get; set; } = global::Utils.Clock.Now;

        public virtual string HistoryData => string.Empty;

        /// <summary>Gathers values that need reading (history data) before the template renders.</summary>
        public virtual Task BuildAsync()
        {
            return Task.CompletedTask;
        }
    }
}
