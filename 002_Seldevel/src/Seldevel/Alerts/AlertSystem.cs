using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using Collector;
using Events2;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Network;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    /// <summary>
    /// The server's alert system: the registered condition and action types, the stored alerts
    /// (through <see cref="IAlertService"/>), and the alerts running on the hosts of attached
    /// collectors. An alert runs on a host when it is bound to that host of the collector's session
    /// or when the host's address is in a mask bound to it; each trace result of the host is handed
    /// to the alert, which performs its actions and writes the alert log.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertSystem : IAlertSystem
    {
        public const int DefaultMaxLogEntries = 1000;

        private readonly IAlertService store;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<string, CollectorService> collectors = new ConcurrentDictionary<string, CollectorService>();
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<int, List<Alert>>> running =
            new ConcurrentDictionary<string, ConcurrentDictionary<int, List<Alert>>>();
        private AlertConfigCollections configs = new AlertConfigCollections();

        public AlertSystem(IPingServer pingServer, ILicenseService licenseService, IAlertService store, EmailSettings emailSettings)
        {
            PingServer = pingServer;
            LicenseService = licenseService;
            this.store = store;
            EmailSettings = emailSettings ?? new EmailSettings();
        }

        public Dictionary<string, AlertActionType> AlertActions { get; } = new Dictionary<string, AlertActionType>();

        public Dictionary<string, AlertConditionType> AlertConditions { get; } = new Dictionary<string, AlertConditionType>();

        public IPingServer PingServer { get; set; }

        public ILicenseService LicenseService { get; set; }

        public EmailSettings EmailSettings { get; set; }

        public int MaxLogEntries { get; set; } = DefaultMaxLogEntries;

        public ConditionStateTrigger[] ConditionStateTriggers => ConditionStateTrigger.All;

        public AlertConfigCollections Configs => configs;

        public event AlertActionFiredHandler ClientAlertActionFiredAsync;

        public event AlertActionTestedHandler ClientAlertActionTestedAsync;

        /// <summary>Raised for failures the alert system can't hand back to a caller.</summary>
        public event Action<Exception> ErrorOccurred;

        public string GetAlertActionName(string alertActionTypeID)
        {
            if (alertActionTypeID != null && AlertActions.TryGetValue(alertActionTypeID, out var type))
                return type.Name;
            return alertActionTypeID ?? string.Empty;
        }

        /// <summary>Reads the stored alerts; the running alerts are rebuilt from them.</summary>
        public async Task LoadAsync()
        {
            var loaded = await store.LoadAllAsync();
            configs = loaded ?? new AlertConfigCollections();
            await RestartAllAsync();
        }

        public async Task<IEnumerable<AlertLogEntry>> GetAlertLogEntriesAsync()
        {
            return await store.GetLogEntriesAsync();
        }

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
        {
            if (sessionID == null || !configs.SessionHostAlertBindings.TryGetValue(sessionID, out var bindings))
                return Enumerable.Empty<ISessionAlertConfig>();
            return bindings.Select(b => new SessionAlertConfig { AlertID = b.AlertID, HostID = b.HostID }).ToList();
        }

        public async Task SaveAlertConfigsAsync(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            var ids = new List<int>();
            foreach (var bundle in configBundles)
            {
                var saved = await store.SaveBundleAsync(bundle);
                ids.Add(saved.AlertConfig.ID);
            }
            configs = await store.LoadAllAsync();
            await RefreshRunningAlertsAsync(ids.ToArray());
        }

        public async Task AddHostToAlertAsync(int alertID, string sessionID, int hostID)
        {
            await store.SaveSessionHostBindingAsync(new SessionHostAlertBinding { AlertID = alertID, SessionID = sessionID, HostID = hostID });
            configs = await store.LoadAllAsync();
            await RefreshRunningAlertsAsync(new[] { alertID });
        }

        /// <summary>Binds an alert to the hosts in an IP mask; returns an error text, or an empty one.</summary>
        public async Task<string> AddMaskToAlertAsync(int alertID, int maskID, string mask)
        {
            IpMaskRule rule;
            try
            {
                rule = IpMaskRule.Create(mask);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            await store.SaveHostMaskBindingAsync(new HostMaskAlertBinding { ID = maskID, AlertID = alertID, IPMask = rule });
            configs = await store.LoadAllAsync();
            await RefreshRunningAlertsAsync(new[] { alertID });
            return string.Empty;
        }

        public int GetAlertConfigCount()
        {
            return configs.AlertConfigs.Count;
        }

        /// <summary>Stops the running alerts with these ids and starts them again from their stored configuration.</summary>
        public async Task RefreshRunningAlertsAsync(int[] alertIds)
        {
            var ids = new HashSet<int>(alertIds ?? Array.Empty<int>());
            await gate.WaitAsync();
            try
            {
                foreach (var byHost in running.Values)
                {
                    foreach (var hostID in byHost.Keys.ToList())
                    {
                        var alerts = byHost[hostID];
                        foreach (var alert in alerts.Where(a => ids.Contains(a.ID)).ToList())
                        {
                            await alert.StopAsync();
                            alerts.Remove(alert);
                        }
                    }
                }
                foreach (var collector in collectors.Values)
                {
                    await StartAlertsForCollectorAsync(collector, ids);
                }
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>Runs the bound alerts on a collector's hosts from now on.</summary>
        public async Task AttachCollectorAsync(CollectorService collector)
        {
            if (collector == null || !collectors.TryAdd(collector.CollectorID, collector))
                return;
            collector.TraceHopEventAsync += OnTraceHopAsync;
            await gate.WaitAsync();
            try
            {
                await StartAlertsForCollectorAsync(collector, null);
            }
            finally
            {
                gate.Release();
            }
        }

        public async Task DetachCollectorAsync(CollectorService collector)
        {
            if (collector == null || !collectors.TryRemove(collector.CollectorID, out _))
                return;
            collector.TraceHopEventAsync -= OnTraceHopAsync;
            await gate.WaitAsync();
            try
            {
                if (running.TryRemove(collector.CollectorID, out var byHost))
                {
                    foreach (var alert in byHost.Values.SelectMany(a => a).ToList())
                        await alert.StopAsync();
                }
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>Hands a trace result to the alerts running on its host (starting the ones its address binds it to).</summary>
        public async Task ProcessTraceEventAsync(string collectorID, ITraceEventArgs args)
        {
            if (args == null || collectorID == null || !collectors.TryGetValue(collectorID, out var collector))
                return;
            var byHost = running.GetOrAdd(collectorID, _ => new ConcurrentDictionary<int, List<Alert>>());
            if (!byHost.ContainsKey(args.HostID))
            {
                await gate.WaitAsync();
                try
                {
                    if (!byHost.ContainsKey(args.HostID))
                        await StartAlertsForHostAsync(collector, args.HostID, null);
                }
                finally
                {
                    gate.Release();
                }
            }
            if (!byHost.TryGetValue(args.HostID, out var alerts))
                return;
            foreach (var alert in alerts.ToList())
                await alert.NewSampleAsync(args);
        }

        private Task OnTraceHopAsync(ITraceEventArgs args)
        {
            return ProcessTraceEventAsync(args.CollectorID, args);
        }

        private async Task RestartAllAsync()
        {
            await gate.WaitAsync();
            try
            {
                foreach (var alert in running.Values.SelectMany(h => h.Values).SelectMany(a => a).ToList())
                    await alert.StopAsync();
                running.Clear();
                foreach (var collector in collectors.Values)
                    await StartAlertsForCollectorAsync(collector, null);
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task StartAlertsForCollectorAsync(CollectorService collector, ISet<int> onlyAlertIds)
        {
            var hostIDs = new HashSet<int>(collector.GetHostIDs() ?? Array.Empty<int>());
            if (collector.SessionID != null && configs.SessionHostAlertBindings.TryGetValue(collector.SessionID, out var bindings))
            {
                foreach (var binding in bindings)
                    hostIDs.Add(binding.HostID);
            }
            foreach (var hostID in hostIDs)
                await StartAlertsForHostAsync(collector, hostID, onlyAlertIds);
        }

        /// <summary>The stored alerts bound to a host of a collector, by session binding or by address mask.</summary>
        private IEnumerable<AlertConfig> BoundAlerts(CollectorService collector, IHost host)
        {
            var ids = new HashSet<int>();
            if (collector.SessionID != null && configs.SessionHostAlertBindings.TryGetValue(collector.SessionID, out var bindings))
            {
                foreach (var binding in bindings.Where(b => b.HostID == host.HostID))
                    ids.Add(binding.AlertID);
            }
            if (host.IPAddress != null)
            {
                foreach (var binding in configs.HostMaskAlertBindings.Where(b => b.IPMask != null && b.IPMask.IsMatch(host.IPAddress)))
                    ids.Add(binding.AlertID);
            }
            foreach (var id in ids)
            {
                if (configs.AlertConfigs.TryGetValue(id, out var config))
                    yield return config;
            }
        }

        private async Task StartAlertsForHostAsync(CollectorService collector, int hostID, ISet<int> onlyAlertIds)
        {
            var byHost = running.GetOrAdd(collector.CollectorID, _ => new ConcurrentDictionary<int, List<Alert>>());
            var alerts = byHost.GetOrAdd(hostID, _ => new List<Alert>());
            var host = collector.GetHost(hostID) as HostEntry;
            if (host == null)
                return;
            foreach (var config in BoundAlerts(collector, host))
            {
                if (onlyAlertIds != null && !onlyAlertIds.Contains(config.ID))
                    continue;
                if (alerts.Any(a => a.ID == config.ID))
                    continue;
                var alert = CreateAlert(config, collector, host);
                if (alert == null)
                    continue;
                alerts.Add(alert);
                try
                {
                    await alert.StartAsync();
                }
                catch (Exception ex)
                {
                    await alert.WriteToAlertEventLogAsync(null, ex.Message);
                }
            }
        }

        /// <summary>Builds a running alert from its stored condition and actions; null when its condition is unknown.</summary>
        public Alert CreateAlert(AlertConfig config, CollectorService collector, HostEntry host)
        {
            if (!configs.ConditionConfigs.TryGetValue(config.ConditionID, out var conditionConfig)
                || conditionConfig.ConditionType == null
                || !AlertConditions.TryGetValue(conditionConfig.ConditionType, out var conditionType))
                return null;

            var alert = new Alert(this, config, collector, host);
            var condition = conditionType.Constructor();
            if (conditionConfig.ConfigData != null)
                condition.PopulateFromJObject(conditionConfig.ConfigData);
            condition.Init(alert, conditionConfig, collector, host, PingServer);
            alert.SetCondition(condition);

            foreach (var actionID in config.ActionIDs)
            {
                if (!configs.ActionsConfigs.TryGetValue(actionID, out var actionConfig))
                    continue;
                if (actionConfig.ActionType == null || !AlertActions.TryGetValue(actionConfig.ActionType, out var actionType))
                {
                    _ = alert.WriteToAlertEventLogAsync(null, actionConfig.ActionType ?? string.Empty);
                    continue;
                }
                var action = actionType.Constructor();
                action.AlertSystem = this;
                action.PingServer = action.PingServer ?? PingServer;
                action.LicenseService = action.LicenseService ?? LicenseService;
                action.Init(alert, actionConfig, collector, host);
                alert.AddAction(action);
            }
            return alert;
        }

        public IEnumerable<Alert> GetRunningAlerts()
        {
            return running.Values.SelectMany(h => h.Values).SelectMany(a => a).ToList();
        }

        internal async Task WriteLogEntryAsync(AlertLogEntry entry)
        {
            await store.AddLogEntryAsync(entry, MaxLogEntries);
        }

        internal void ReportError(Exception ex)
        {
            ErrorOccurred?.Invoke(ex);
        }

        internal async Task RaiseClientActionFiredAsync(Alert alert, AlertAction action, bool failing, bool changed, ITraceEventArgs traceEventArgs)
        {
            var handler = ClientAlertActionFiredAsync;
            if (handler == null)
                return;
            var args = new ClientAlertActionFiredArgs
            {
                AlertID = alert.ID,
                AlertName = alert.Name,
                HostID = alert.Host?.HostID ?? 0,
                SessionID = alert.SessionID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                SerializedAlertAction = action.SerializeAsJObject().ToString(Formatting.None),
                ConditionStatePassed = !failing,
                ConditionStateChanged = changed,
                TraceEventArgs = traceEventArgs,
                AgentName = alert.Collector?.HubSentinelID > 0 ? alert.Collector.GetSentinelName() : string.Empty,
                ConditionConfig = alert.Condition?.GetConfig()?.ConfigData?.ToString(Formatting.None),
            };
            if (alert.Condition is Conditions.QualityThresholdCondition quality && quality.QualityDefPS != null)
            {
                args.LatestQuality = quality.scoreCalculator.GetCurrentQuality().ToString();
                args.QualityScore = quality.scoreCalculator.CurrentScore;
                args.QualityDefinitionId = quality.QualityDefId;
                args.QualityDefinition = JsonConvert.SerializeObject(quality.QualityDefPS);
            }
            foreach (AlertActionFiredHandler one in handler.GetInvocationList())
                await one(args);
        }

        /// <summary>Performs a configured action once as a test on a collector's host; returns its JSON result.</summary>
        public async Task<string> TestAlertActionAsync(AlertActionConfig actionConfig, string collectorID, int hostID)
        {
            if (actionConfig?.ActionType == null || !AlertActions.TryGetValue(actionConfig.ActionType, out var actionType))
                throw new AlertException(actionConfig?.ActionType ?? string.Empty);
            collectors.TryGetValue(collectorID ?? string.Empty, out var collector);
            var host = collector?.GetHost(hostID) as HostEntry;
            var alert = new Alert(this, new AlertConfig { Name = actionConfig.Name }, collector, host);
            var action = actionType.Constructor();
            action.AlertSystem = this;
            action.PingServer = action.PingServer ?? PingServer;
            action.LicenseService = action.LicenseService ?? LicenseService;
            action.Init(alert, actionConfig, collector, host);
            if (action.ClientSide && ClientAlertActionTestedAsync != null)
            {
                await ClientAlertActionTestedAsync(new ClientAlertActionFiredArgs
                {
                    AlertName = actionConfig.Name,
                    HostID = hostID,
                    SessionID = collector?.SessionID,
                    AlertActionID = actionConfig.ID,
                    AlertActionType = actionConfig.ActionType,
                    SerializedAlertAction = action.SerializeAsJObject().ToString(Formatting.None),
                });
                return string.Empty;
            }
            return await action.PerformTestAlertAsync();
        }
    }
}
