using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Events;
using Events2;
using CacheEntries;
using Seldevel.Controller;
using SelfHostedWebAPI.Services;
using Targets;

namespace Seldevel.Model
{
    /// <summary>
    /// A summary as the web services work on it: the ping server's summary, with its number (ID),
    /// its description, and adding or removing traces and hosts by the collector they come from.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RuntimeSummary : ISummary
    {
        private readonly ISummary _summary;
        private readonly SelfHostedPingServerService _service;

        public RuntimeSummary(ISummary summary, SelfHostedPingServerService service)
        {
            _summary = summary ?? throw new ArgumentNullException(nameof(summary));
            _service = service;
        }

        /// <summary>The ping server's summary.</summary>
        public ISummary Summary => _summary;

        /// <summary>The summary's number (from its unique ID).</summary>
        public long ID => SummaryNumbers.NumberOf(_summary.UniqueID);

        /// <summary>The summary's name; setting it renames the summary in the ping server.</summary>
        public string Description
        {
            get => _summary.Name;
            set => _service.RenameSummaryAsync(_summary.UniqueID, value).GetAwaiter().GetResult();
        }

        /// <summary>True (with its sentinel) when the collector is in this summary and runs on a sentinel.</summary>
        public bool TryGetSentinelIDForCollector(ICollector collector, out string sentinelID)
        {
            sentinelID = null;
            if (collector == null || string.IsNullOrEmpty(collector.SentinelID))
                return false;
            if (!(_summary.Hosts ?? new List<ISummaryItem>()).Any(h => h.CollectorID == collector.CollectorID))
                return false;
            sentinelID = collector.SentinelID;
            return true;
        }

        /// <summary>Adds a trace to the summary: its target host.</summary>
        public Task AddSession(ICollector collector)
        {
            IHost target = collector.GetTargetHost();
            return _summary.AddHostAsync(collector.CollectorID, target?.HostID ?? 1);
        }

        public async Task AddHost(IHost host)
        {
            ICollector collector = await FindCollectorAsync(host);
            await _summary.AddHostAsync(collector.CollectorID, host.HostID);
        }

        public async Task RemoveHost(IHost host)
        {
            ICollector collector = await FindCollectorAsync(host);
            await _summary.RemoveHostAsync(collector.CollectorID, host.HostID);
        }

        /// <summary>Writes the traces of the summary's hosts to the store.</summary>
        public async Task PersistAll()
        {
            foreach (string collectorID in (_summary.Hosts ?? new List<ISummaryItem>()).Select(h => h.CollectorID).Distinct().ToList())
            {
                ICollector collector = await _service.GetCollectorByIDAsync(collectorID);
                if (collector != null)
                    await collector.PersistAll();
            }
        }

        private async Task<ICollector> FindCollectorAsync(IHost host)
        {
            if (host is RuntimeHost runtimeHost)
                return runtimeHost.Collector;
            return await _service.FindCollectorOfHostAsync(host)
                ?? throw new ArgumentException("No trace has the host " + host?.PreferredName, nameof(host));
        }

        #region ISummary: the ping server's summary

        public event TraceEventHandler TraceHopEventAsync { add => _summary.TraceHopEventAsync += value; remove => _summary.TraceHopEventAsync -= value; }
        public event HostNameChangedHandler HostNameResolvedAsync { add => _summary.HostNameResolvedAsync += value; remove => _summary.HostNameResolvedAsync -= value; }
        public event TargetHostChangedHandler TargetHostChanged { add => _summary.TargetHostChanged += value; remove => _summary.TargetHostChanged -= value; }
        public event HostAddedHandler SummaryChangedAsync { add => _summary.SummaryChangedAsync += value; remove => _summary.SummaryChangedAsync -= value; }
        public event CompletionHandler SummaryRenamedAsync { add => _summary.SummaryRenamedAsync += value; remove => _summary.SummaryRenamedAsync -= value; }
        public event ConfigurationChangedHandler CollectorConfigurationChangedAsync { add => _summary.CollectorConfigurationChangedAsync += value; remove => _summary.CollectorConfigurationChangedAsync -= value; }
        public event ErrorRaisedHandler CollectorStatusChangedAsync { add => _summary.CollectorStatusChangedAsync += value; remove => _summary.CollectorStatusChangedAsync -= value; }
        public event TraceIntervalChangedHandler CollectorTraceIntervalChangedAsync { add => _summary.CollectorTraceIntervalChangedAsync += value; remove => _summary.CollectorTraceIntervalChangedAsync -= value; }

        public string ContractID { get => _summary.ContractID; set => _summary.ContractID = value; }
        public List<ISummaryItem> Hosts { get => _summary.Hosts; set => _summary.Hosts = value; }
        public bool IsAllTargets { get => _summary.IsAllTargets; set => _summary.IsAllTargets = value; }
        public string UniqueID { get => _summary.UniqueID; set => _summary.UniqueID = value; }
        public string Name { get => _summary.Name; set => _summary.Name = value; }
        public int DbID { get => _summary.DbID; set => _summary.DbID = value; }
        public string ConfigurationID { get => _summary.ConfigurationID; set => _summary.ConfigurationID = value; }

        public void SetConfigID(string configID) => _summary.SetConfigID(configID);
        public Task SetConfigIDAsync(string configID) => _summary.SetConfigIDAsync(configID);
        public Task AddHostAsync(string collectorID, int hostID) => _summary.AddHostAsync(collectorID, hostID);
        public Task RemoveHostAsync(string collectorID, int hostID) => _summary.RemoveHostAsync(collectorID, hostID);
        public Task RemoveAllHostsFromSessionAsync(string sessionID) => _summary.RemoveAllHostsFromSessionAsync(sessionID);
        public Task SetNameAsync(string NewName) => _summary.SetNameAsync(NewName);
        public bool AnyRequireEntireDataAggregation() => _summary.AnyRequireEntireDataAggregation();

        /// <summary>The view owns nothing: the ping server keeps (and disposes) its summary.</summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
