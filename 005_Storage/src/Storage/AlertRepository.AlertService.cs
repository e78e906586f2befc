/*
 * AlertRepository as the engine's App.Networking.IAlertService: the interface's operations are
 * the repository's, under the names the interface gives them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Networking;
using Seldevel.Alerts;

namespace Storage
{
    public partial class AlertRepository : IAlertService
    {
        public Task<AlertComponentConfigBundle> SaveBundleAsync(AlertComponentConfigBundle bundle) => SaveComponentBundleAsync(bundle);

        public Task SaveAlertAsync(AlertConfig alert) => SaveAlertConfigAsync(alert);

        public Task SaveConditionAsync(AlertConditionConfig condition) => SaveAlertConditionAsync(condition);

        public Task SaveActionAsync(AlertActionConfig action) => SaveAlertActionAsync(action);

        public Task DeleteHostMaskBindingAsync(string id) => DeleteHostMaskBindingsAsync(id);

        public Task DeleteSessionHostBindingAsync(string id) => DeleteSessionHostBindingsAsync(id);

        public Task DeleteAlertAsync(string id) => DeleteAlertConfigsAsync(id);

        public Task DeleteConditionAsync(string id) => DeleteAlertConditionsAsync(id);

        public Task DeleteActionAsync(string id) => DeleteAlertActionsAsync(id);

        public Task<AlertConfigCollections> LoadAllAsync() => LoadAlertConfigCollectionsAsync();

        public Task AddLogEntryAsync(AlertLogEntry entry, int maxEntries) => InsertAlertLogEntryAsync(entry, maxEntries);

        public Task<IEnumerable<AlertLogEntry>> GetLogEntriesAsync() => GetAlertLogEntriesAsync();

        /// <summary>Saves imported alerts as new ones and binds each to the hosts its session bindings name, in the given session.</summary>
        public async Task ImportAsync(AlertConfigCollections collections, string sessionId)
        {
            var newIds = await ImportConfigsAsync(collections);
            foreach (var binding in collections.SessionHostAlertBindings.Values.SelectMany(b => b))
            {
                if (!newIds.TryGetValue(binding.AlertID, out int alertId))
                    continue;
                await SaveSessionHostBindingAsync(new SessionHostAlertBinding { AlertID = alertId, SessionID = sessionId, HostID = binding.HostID });
            }
            foreach (var binding in collections.HostMaskAlertBindings)
            {
                if (newIds.TryGetValue(binding.AlertID, out int alertId))
                    await SaveHostMaskBindingAsync(new HostMaskAlertBinding { AlertID = alertId, IPMask = binding.IPMask });
            }
        }

        /// <summary>Saves imported alerts as new ones and binds each to the given hosts in the sessions of its bindings.</summary>
        public async Task ImportAsync(AlertConfigCollections collections, IEnumerable<int> hostIds)
        {
            var hosts = new HashSet<int>(hostIds ?? Enumerable.Empty<int>());
            var newIds = await ImportConfigsAsync(collections);
            foreach (var binding in collections.SessionHostAlertBindings.Values.SelectMany(b => b).Where(b => hosts.Contains(b.HostID)))
            {
                if (newIds.TryGetValue(binding.AlertID, out int alertId))
                    await SaveSessionHostBindingAsync(new SessionHostAlertBinding { AlertID = alertId, SessionID = binding.SessionID, HostID = binding.HostID });
            }
        }

        public async Task<IEnumerable<SessionHostAlertBinding>> GetSessionHostBindingsAsync(int hostId)
        {
            return (await GetSessionHostBindingsAsync()).Where(b => b.HostID == hostId).ToList();
        }

        /// <summary>Saves each imported alert with its condition and actions under new ids; returns old id → new id.</summary>
        private async Task<Dictionary<int, int>> ImportConfigsAsync(AlertConfigCollections collections)
        {
            var newIds = new Dictionary<int, int>();
            foreach (var alert in collections.AlertConfigs.Values)
            {
                if (!collections.ConditionConfigs.TryGetValue(alert.ConditionID, out var condition))
                    continue;
                var bundle = new AlertComponentConfigBundle
                {
                    AlertConfig = new AlertConfig { Name = alert.Name },
                    ConditionConfig = new AlertConditionConfig { Name = condition.Name, ConditionType = condition.ConditionType, ConfigData = condition.ConfigData },
                    ActionConfigs = alert.ActionIDs
                        .Where(collections.ActionsConfigs.ContainsKey)
                        .Select(id => collections.ActionsConfigs[id])
                        .Select(a => new AlertActionConfig { Name = a.Name, ActionType = a.ActionType, ConfigData = a.ConfigData, StateTrigger = a.StateTrigger })
                        .ToList(),
                };
                var saved = await SaveComponentBundleAsync(bundle);
                newIds[alert.ID] = saved.AlertConfig.ID;
            }
            return newIds;
        }
    }
}
