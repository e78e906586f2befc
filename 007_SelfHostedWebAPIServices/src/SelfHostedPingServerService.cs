using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Identifiers;
using ScreenService;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Entities;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using SharedWebAPI.Models;
using Targets;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The web interface's view of the running ping server: finds and creates collectors,
    /// builds grid rows and graph buckets from them, and passes summaries, sessions, comments,
    /// sentinels, settings pages and support tickets through to the ping server, the settings
    /// and the screen service of the server connection it was started with.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SelfHostedPingServerService
    {
        private const int TraceHistoryLength = 20;

        private readonly ServerConnection _connection;
        private readonly SettingStorage _settings;
        private readonly List<string> _traceHistory = new List<string>();

        public SelfHostedPingServerService(ServerConnection connection, SettingStorage settings)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _settings = settings;
        }

        public IPingServer GetPingServer() => _connection.PingServer;

        private IPingServer Ping => _connection.PingServer;

        #region Collectors

        /// <summary>The collector with this session ID, or with this collector ID; null when none.</summary>
        public async Task<ICollector> GetCollectorBySessionID(string sessionID)
        {
            if (string.IsNullOrEmpty(sessionID))
                return null;
            return await Ping.GetCollectorBySessionIDAsync(sessionID)
                ?? (Ping.ContainsCollectorKey(sessionID) ? await Ping.GetCollectorByIDAsync(sessionID) : null);
        }

        public Task<ICollector> GetCollectorByIDAsync(string collectorID) => Ping.GetCollectorByIDAsync(collectorID);

        public Task<ICollector> GetCollectorByUniqueID(string collectorID) => GetCollectorBySessionID(collectorID);

        private async Task<List<ICollector>> GetOpenCollectorsAsync()
        {
            var collectors = new List<ICollector>();
            foreach (ICollectorSessionData data in Ping.GetCollectorSessionData() ?? new ICollectorSessionData[0])
            {
                ICollector collector = await Ping.GetCollectorByIDAsync(data.CollectorID);
                if (collector != null)
                    collectors.Add(collector);
            }
            return collectors;
        }

        private void RememberTarget(string target)
        {
            lock (_traceHistory)
            {
                _traceHistory.Remove(target);
                _traceHistory.Insert(0, target);
                if (_traceHistory.Count > TraceHistoryLength)
                    _traceHistory.RemoveAt(_traceHistory.Count - 1);
            }
        }

        public string[] GetTraceHistory()
        {
            lock (_traceHistory)
                return _traceHistory.ToArray();
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            RememberTarget(targetDescription ?? targetHostname);
            return Ping.CreateNewTraceAsync(targetDescription, targetIP, targetHostname,
                string.IsNullOrEmpty(configID) ? Ping.GetDefaultConfigID() : configID,
                traceInterval <= TimeSpan.Zero ? Ping.GetDefaultTraceInterval() : traceInterval,
                newSessionID, autoStart);
        }

        /// <summary>An open collector tracing this address, or a new one started for it.</summary>
        public async Task<ICollector> FindOrCreateCollectorByIPAddress(IPAddress address, string configID, TimeSpan? traceInterval)
        {
            foreach (ICollector open in await GetOpenCollectorsAsync())
            {
                IHost target = open.GetTargetHost();
                if (target?.IPAddress != null && target.IPAddress.Equals(address))
                    return open;
            }
            string id = await CreateNewTraceAsync(address.ToString(), address, address.ToString(), configID, traceInterval ?? Ping.GetDefaultTraceInterval(), null, true);
            return await Ping.GetCollectorByIDAsync(id);
        }

        /// <summary>An open collector for this target, or a new one started for it (on the agent when one is named).</summary>
        public async Task<ICollector> FindOrCreateCollectorByTargetInfo(string targetName, TargetInfo target, string configID, TimeSpan traceInterval, long? agentId)
        {
            foreach (ICollector open in await GetOpenCollectorsAsync())
            {
                if (string.Equals(open.OriginalTarget, targetName, StringComparison.OrdinalIgnoreCase))
                    return open;
            }

            string id;
            if (agentId.GetValueOrDefault() > 0)
            {
                ClientSentinelInfo sentinel = (await Ping.GetSentinels())?.FirstOrDefault(s => s.ID == agentId.Value)
                    ?? throw new Exception("Unknown agent " + agentId.Value);
                id = await Ping.CreateNewTraceOnSentinel(Guid.NewGuid().ToString(), targetName,
                    string.IsNullOrEmpty(configID) ? Ping.GetDefaultConfigID() : configID, traceInterval, sentinel.ID, sentinel.UniqueID, false);
            }
            else
            {
                IPAddress address = target?.E() ?? IPAddress.None;
                id = await CreateNewTraceAsync(target?.B() ?? targetName, address, target?.b() ?? targetName, configID, traceInterval, null, true);
            }
            return await Ping.GetCollectorByIDAsync(id);
        }

        /// <summary>
        /// Closes the collector of this session and gives it back with the summaries it was taken
        /// out of (all that had its hosts, less those excluded by number); null when there is none.
        /// </summary>
        public async Task<RuntimeCollector> RemoveCollector(string sessionID, long[] excludeRemovalFromSummaryIds)
        {
            ICollector collector = await GetCollectorBySessionID(sessionID);
            if (collector == null)
                return null;
            var leftSummaries = new List<string>();
            foreach (ISummaryDetails details in GetAllSummaryDetails())
            {
                if (details.IsAllTargets || !(details.Hosts ?? new List<ISummaryItem>()).Any(h => h.CollectorID == collector.CollectorID))
                    continue;
                if (excludeRemovalFromSummaryIds != null && excludeRemovalFromSummaryIds.Contains(SummaryNumbers.NumberOf(details.UniqueID)))
                    continue;
                ISummary summary = Ping.FindSummaryByUniqueID(details.UniqueID);
                if (summary != null)
                    await summary.RemoveAllHostsFromSessionAsync(collector.SessionID);
                leftSummaries.Add(IdCodec.Encode(details.UniqueID));
            }
            await Ping.CloseCollectorAsync(collector.CollectorID);
            return new RuntimeCollector(collector, leftSummaries);
        }

        /// <summary>The open collector that traces this host (the same host object); null when none.</summary>
        public async Task<ICollector> FindCollectorOfHostAsync(IHost host)
        {
            if (host == null)
                return null;
            if (host is RuntimeHost runtimeHost)
                return runtimeHost.Collector;
            foreach (ICollector open in await GetOpenCollectorsAsync())
            {
                if (ReferenceEquals(open.GetHost(host.HostID), host))
                    return open;
            }
            return null;
        }

        /// <summary>The open collector that traces this host; null when none.</summary>
        public ICollector FindCollectorOfHost(IHost host) => FindCollectorOfHostAsync(host).GetAwaiter().GetResult();

        public async Task PauseItem(string webId)
        {
            ICollector collector = await GetCollectorBySessionID(EntityId.A(webId).A());
            if (collector != null)
                await collector.PauseAsync();
        }

        public async Task ResumeItem(string webId)
        {
            ICollector collector = await GetCollectorBySessionID(EntityId.A(webId).A());
            if (collector != null)
                await collector.StartAsync();
        }

        public Task UpdateConfiguration(ICollector collector, string configID) => collector.SetConfigurationAsync(configID);

        public Task UpdateTraceInterval(ICollector collector, TimeSpan interval) => collector.SetTraceIntervalAsync(interval);

        /// <summary>Restarts a collector that runs on an agent: it stops and traces again.</summary>
        public async Task RestartTraceOnAgent(string sentinelID, ICollector collector)
        {
            await collector.PauseAsync();
            await collector.StartAsync();
        }

        #endregion

        #region Hosts

        /// <summary>The host a web ID ("session:host") names; the target host when no host is given.</summary>
        public async Task<IHost> FindHostByID(string webId)
        {
            EntityId id = EntityId.A(webId);
            ICollector collector = await GetCollectorBySessionID(id.A());
            if (collector == null)
                return null;
            IHost host = id.a().HasValue ? collector.GetHost(id.a().Value) : collector.GetTargetHost();
            return host == null ? null : new RuntimeHost(collector, host);
        }

        public Task<IHost> FindHostByQuery(string hostQuery) => FindHostByID(hostQuery);

        /// <summary>Resolves the host's name again in every open collector that traces it.</summary>
        public async Task IdleReresolveHost(IHost host)
        {
            if (host?.IPAddress == null)
                return;
            foreach (ICollector collector in await GetOpenCollectorsAsync())
            {
                int hostID = collector.FindHostByIP(host.IPAddress);
                if (hostID > 0)
                    await collector.ReResolveDnsNameAsync(hostID);
            }
        }

        #endregion

        #region Grid rows and graph data

        private static TraceGraphRowDTO BuildRow(ICollector collector, IHost host, int hop, IDataPointBucket totals)
        {
            var row = new TraceGraphRowDTO
            {
                ID = new EntityId(collector.SessionID, host.HostID).ToIdString(),
                HostID = host.HostID,
                Hop = hop,
                Name = host.PreferredName,
                IPAddress = host.IPAddress?.ToString(),
            };
            row.Values[nameof(WebColumnType.Hop)] = hop.ToString();
            row.Values[nameof(WebColumnType.DNSName)] = host.PreferredName;
            row.Values[nameof(WebColumnType.IPAddress)] = row.IPAddress;
            if (totals != null)
            {
                int sent = totals.LatencyCount + totals.LostPacketCount;
                row.Values[nameof(WebColumnType.Avg)] = totals.LatencyCount > 0 ? totals.AverageLatency.ToString("0.#") : string.Empty;
                row.Values[nameof(WebColumnType.Min)] = totals.LatencyCount > 0 ? totals.LatencyMinimum.ToString("0.#") : string.Empty;
                row.Values[nameof(WebColumnType.Cur)] = totals.LatencyCount > 0 ? totals.FirstLatency.ToString("0.#") : string.Empty;
                row.Values[nameof(WebColumnType.ErrCount)] = totals.LostPacketCount.ToString();
                row.Values[nameof(WebColumnType.PacketLoss)] = sent > 0 ? (100.0 * totals.LostPacketCount / sent).ToString("0.#") : string.Empty;
            }
            return row;
        }

        /// <summary>One bucket over the whole range: the host's totals (average, minimum, losses) in it.</summary>
        private static async Task<IDataPointBucket> GetTotalsAsync(ICollector collector, int hostID, DateTime start, DateTime end, CancellationToken cancelToken)
        {
            long ticks = Math.Max(1, (end - start).Ticks);
            IDataPointBuckets buckets = await collector.GetDataPointBucketsAsync(hostID, start.ToUniversalTime(), end.ToUniversalTime(), ticks, false, true, cancelToken);
            var points = buckets?.Points;
            if (points == null || points.Count == 0)
                return null;
            var total = new DataPointBucket();
            int latencyCount = points.Sum(p => p.LatencyCount);
            total.LatencyCount = latencyCount;
            total.LostPacketCount = points.Sum(p => p.LostPacketCount);
            total.AverageLatency = latencyCount > 0 ? points.Sum(p => p.AverageLatency * p.LatencyCount) / latencyCount : 0;
            total.LatencyMinimum = points.Where(p => p.LatencyCount > 0).Select(p => p.LatencyMinimum).DefaultIfEmpty(0).Min();
            total.FirstLatency = points.LastOrDefault(p => p.LatencyCount > 0)?.AverageLatency ?? 0;
            return total;
        }

        private async Task<List<TraceGraphRowDTO>> BuildRowsAsync(IEnumerable<IRowUpdateRequest> requests, string defaultSessionID, CancellationToken cancelToken)
        {
            var rows = new List<TraceGraphRowDTO>();
            foreach (IRowUpdateRequest request in requests ?? Enumerable.Empty<IRowUpdateRequest>())
            {
                cancelToken.ThrowIfCancellationRequested();
                EntityId id = EntityId.A(string.IsNullOrEmpty(request.ID) ? defaultSessionID : request.ID);
                ICollector collector = await GetCollectorBySessionID(id.A());
                if (collector == null)
                    continue;

                int[] hostIDs = id.a().HasValue ? new[] { id.a().Value } : collector.GetHostIDs() ?? new int[0];
                IDateTimeRange temporals = await collector.GetDataTemporalsAsync();
                TimeSpan interval = await collector.GetTraceIntervalAsync();
                bool running = await collector.GetStatusAsync() == CollectorStatus.Running;

                int hop = 0;
                foreach (IHost host in collector.GetHosts(hostIDs) ?? new IHost[0])
                {
                    hop++;
                    if (host == null)
                        continue;
                    TraceGraphRowDTO row = BuildRow(collector, host, id.a().HasValue ? 0 : hop,
                        await GetTotalsAsync(collector, host.HostID, request.Start, request.End, cancelToken));
                    row.Start = request.Start;
                    row.End = request.End;
                    row.TraceStart = temporals?.Start ?? default;
                    row.TraceEnd = temporals?.End ?? default;
                    row.TraceInterval = interval.TotalSeconds;
                    row.IsRunning = running;
                    row.SentinelId = collector.SentinelID;
                    row.Editable = true;
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>The rows of a target's grid (all its hops when a request has no ID).</summary>
        public async Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID, CancellationToken cancelToken)
        {
            string sessionID = EntityId.A(uniqueID).A();
            List<TraceGraphRowDTO> rows = await BuildRowsAsync(requests, sessionID, cancelToken);
            ICollector collector = await GetCollectorBySessionID(sessionID);

            var result = new TraceGraphRowsDTO(rows, null, DateTime.Now) { UniqueID = uniqueID };
            if (collector != null)
            {
                IHost target = collector.GetTargetHost();
                IDateTimeRange temporals = await collector.GetDataTemporalsAsync();
                result.Details = new TargetDetailsDTO
                {
                    SessionID = collector.SessionID,
                    TargetName = collector.GetOriginalTargetWithAlias(),
                    TargetIP = target?.IPAddress?.ToString(),
                    ConfigurationID = await collector.GetConfigurationIDAsync(),
                    ConfigurationName = await collector.GetConfigurationNameAsync(),
                    TraceInterval = (await collector.GetTraceIntervalAsync()).TotalSeconds,
                    IsRunning = await collector.GetStatusAsync() == CollectorStatus.Running,
                    SentinelId = collector.SentinelID,
                    TraceStart = temporals?.Start,
                    TraceEnd = temporals?.End,
                    ListType = ListType.Target,
                    Editable = true,
                };
                ApplyDisplaySettings(result, result.Details.ConfigurationID);
            }
            return result;
        }

        /// <summary>The rows of a summary's grid (every host in it when a request has no ID) and the summary's details.</summary>
        public Task<TraceGraphRowDTO[]> BuildTraceGraphRowsDTO(out IRowUpdate summaryData, IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID, CancellationToken cancelToken)
        {
            string localID = uniqueID != null && uniqueID.StartsWith(WebConstants.SUMMARY_ID_PREFIX, StringComparison.Ordinal)
                ? IdCodec.Decrypt(uniqueID.Substring(WebConstants.SUMMARY_ID_PREFIX.Length))
                : uniqueID;
            ISummary summary = Ping.FindSummaryByUniqueID(localID);
            summaryData = new SummaryRowUpdate(uniqueID, summary);
            if (summary == null)
                return Task.FromResult(new TraceGraphRowDTO[0]);

            var expanded = new List<IRowUpdateRequest>();
            foreach (IRowUpdateRequest request in requests ?? new IRowUpdateRequest[0])
            {
                if (!string.IsNullOrEmpty(request.ID))
                {
                    expanded.Add(request);
                    continue;
                }
                foreach (ISummaryItem item in summary.Hosts ?? new List<ISummaryItem>())
                    expanded.Add(new RowUpdateRequest { ID = new EntityId(item.CollectorID, item.HostID).ToIdString(), Start = request.Start, End = request.End });
            }
            return BuildSummaryRowsAsync(expanded, cancelToken);
        }

        private async Task<TraceGraphRowDTO[]> BuildSummaryRowsAsync(List<IRowUpdateRequest> requests, CancellationToken cancelToken)
        {
            var rows = new List<TraceGraphRowDTO>();
            foreach (IRowUpdateRequest request in requests)
            {
                EntityId id = EntityId.A(request.ID);
                ICollector collector = await GetCollectorBySessionID(id.A());
                if (collector != null && !string.Equals(collector.SessionID, id.A(), StringComparison.Ordinal))
                    request.ID = new EntityId(collector.SessionID, id.a()).ToIdString();
                rows.AddRange(await BuildRowsAsync(new[] { request }, null, cancelToken));
            }
            return rows.ToArray();
        }

        private sealed class SummaryRowUpdate : IRowUpdate
        {
            public SummaryRowUpdate(string uniqueID, ISummary summary)
            {
                UniqueID = uniqueID;
                if (summary != null)
                    Details = new SummaryDetailsDTO
                    {
                        SummaryName = summary.Name,
                        CanClose = !summary.IsAllTargets,
                        IsAllTargets = summary.IsAllTargets,
                        HostCount = summary.Hosts?.Count ?? 0,
                        ConfigurationID = summary.ConfigurationID,
                        ListType = ListType.Summary,
                        Editable = true,
                    };
            }

            public string UniqueID { get; }
            public ListDetailsDTO Details { get; }
        }

        private void ApplyDisplaySettings(TraceGraphRowsDTO rows, string configID)
        {
            DisplaySettings display = GetCurrentDisplaySettings(configID);
            if (display == null)
                return;
            rows.WarningSpeed = display.LatencyLevelWarn;
            rows.BadSpeed = display.LatencyLevelCritical;
            rows.GraphScale = display.ScaleSampleTimesMS;
        }

        /// <summary>
        /// A host's buckets of <paramref name="periodSeconds"/> over the range; route 0 is the
        /// collector's target host.
        /// </summary>
        public async Task<DataPointBucket[]> GetDataPointBuckets(string collectorPart, string routePart, DateTime startTime, DateTime endTime, long collectorID, long routeID, float periodSeconds, bool includeJitter)
        {
            ICollector collector = await GetCollectorBySessionID(collectorPart);
            if (collector == null)
                return new DataPointBucket[0];
            int hostID = routeID > 0 ? (int)routeID : collector.GetTargetHost()?.HostID ?? 1;
            IDataPointBuckets buckets = await collector.GetDataPointBucketsAsync(hostID, startTime.ToUniversalTime(), endTime.ToUniversalTime(),
                Math.Max(1, (long)(periodSeconds * TimeSpan.TicksPerSecond)), includeJitter);
            return buckets?.Points?.OfType<DataPointBucket>().ToArray() ?? new DataPointBucket[0];
        }

        /// <summary>The buckets of every host in a summary, in one list.</summary>
        public async Task<DataPointBucket[]> GetSummaryDataPointBuckets(string encodedSummaryID, DateTime startTime, DateTime endTime, float periodSeconds, bool includeJitter)
        {
            ISummary summary = Ping.FindSummaryByUniqueID(IdCodec.Decrypt(encodedSummaryID));
            var all = new List<DataPointBucket>();
            foreach (ISummaryItem item in summary?.Hosts ?? new List<ISummaryItem>())
            {
                ICollector collector = await Ping.GetCollectorByIDAsync(item.CollectorID);
                if (collector == null)
                    continue;
                IDataPointBuckets buckets = await collector.GetDataPointBucketsAsync(item.HostID, startTime.ToUniversalTime(), endTime.ToUniversalTime(),
                    Math.Max(1, (long)(periodSeconds * TimeSpan.TicksPerSecond)), includeJitter);
                all.AddRange(buckets?.Points?.OfType<DataPointBucket>() ?? Enumerable.Empty<DataPointBucket>());
            }
            return all.ToArray();
        }

        /// <summary>The statistics the engine computes for a host, in column order.</summary>
        public Builders.ColumnOrdering GetStatDefs() => new Builders.ColumnOrdering(Ping.GetAllHostStatDefs());

        /// <summary>The recent state of a session's trace (its target over the last minutes), for a node of a visual page.</summary>
        public async Task<CollectorMetrics> GetVMforCollector(string sessionID)
        {
            ICollector collector = await GetCollectorBySessionID(EntityId.A(sessionID).A())
                ?? throw new SharedWebAPI.MainStructures.NotFoundException("No session " + sessionID);
            IHost target = collector.GetTargetHost();
            DateTime end = DateTime.UtcNow;
            DateTime start = end - CollectorMetrics.Window;
            IDataPointBucket totals = target == null ? null : await GetTotalsAsync(collector, target.HostID, start, end, CancellationToken.None);
            return new CollectorMetrics(collector.SessionID, collector.GetOriginalTargetWithAlias(), await collector.GetStatusAsync(), totals);
        }

        public IEnumerable<ColumnDef> GetTargetColDefs(string uniqueID) => ((IEnumerable)_connection.TargetColumnDefs)?.OfType<ColumnDef>() ?? Enumerable.Empty<ColumnDef>();

        public IEnumerable<ColumnDef> GetSummaryColDefs(string uniqueID) => ((IEnumerable)_connection.SummaryColumnDefs)?.OfType<ColumnDef>() ?? Enumerable.Empty<ColumnDef>();

        #endregion

        #region Settings and configuration

        public IBaseConfiguration[] GetConfigurations() => Ping.GetConfigurations() ?? new IBaseConfiguration[0];

        public ClientSettings GetClientSettings() => _settings.GetClientSettings();

        public string GetDefaultConfigID() => Ping.GetDefaultConfigID();

        public DisplaySettings GetCurrentDisplaySettings(string configID)
        {
            string id = string.IsNullOrEmpty(configID) ? Ping.GetDefaultConfigID() : configID;
            return _settings?.GetClientConfiguration(id)?.DisplaySettings;
        }

        public bool IsMagnetoEnabled() => Ping.IsMagnetoEnabled();

        public bool GetDisplayCloudConnectPage() => Ping.GetDisplayCloudConnectPage();

        public ILicense GetLicense() => _connection.License;

        public List<IPacketGenInfo> GetPacketConfigs() => Ping.PacketGenerators();

        public List<INetworkInterfaceData> GetNetworkInterfaces() => Ping.NetworkInterfaces();

        public IScreenResponse GetPage(ScreenRequest request) => _connection.ScreenService.GetPage(request);

        public Task<IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
        {
            var request = new ScreenRequest
            {
                Page = screenName,
                SerializedRequestParams = requestParams,
                SerializedWorkingStateData = workingState,
                SerializedEditableSettings = editableSettings,
            };
            request.AfterDeserialize();
            return Task.FromResult(GetPage(request));
        }

        public IScreenResponse LoadSettingsPage(string screenName, string workingState)
        {
            var request = new ScreenRequest { Page = screenName, SerializedWorkingStateData = workingState };
            request.AfterDeserialize();
            return GetPage(request);
        }

        /// <summary>The web interface's address of a session's page.</summary>
        public Task<string> GetSharePageForCollector(string sessionID)
        {
            int port = SelfHostedWebServer.Port;
            return Task.FromResult("http://127.0.0.1:" + port + "/#/target/" + Uri.EscapeDataString(sessionID ?? string.Empty));
        }

        #endregion

        #region Summaries

        /// <summary>
        /// The summary with this unique ID, or with this number (ISummary.ID), as the web services
        /// work on it (a RuntimeSummary); null when none.
        /// </summary>
        public ISummary FindSummaryByUniqueID(string uniqueID)
        {
            ISummary summary = Ping.FindSummaryByUniqueID(uniqueID);
            if (summary == null && long.TryParse(uniqueID, out long number))
            {
                string found = SummaryNumbers.Find(number, GetAllSummaryDetails().Select(s => s.UniqueID));
                summary = found == null ? null : Ping.FindSummaryByUniqueID(found);
            }
            return summary == null ? null : new RuntimeSummary(summary, this);
        }

        /// <summary>The summary a web summary ID (prefix and encoded unique ID) or a plain unique ID names.</summary>
        public Task<ISummary> GetSummary(string webOrLocalID)
        {
            string localID = webOrLocalID != null && webOrLocalID.StartsWith(WebConstants.SUMMARY_ID_PREFIX, StringComparison.Ordinal)
                ? IdCodec.Decrypt(webOrLocalID.Substring(WebConstants.SUMMARY_ID_PREFIX.Length))
                : webOrLocalID;
            return Ping.FindSummaryByUniqueIDAsync(localID);
        }

        public List<ISummaryDetails> GetAllSummaryDetails() => Ping.GetAllSummaryDetails() ?? new List<ISummaryDetails>();

        public Task<List<SummaryDTO>> GetSummaries(ICollection<string> hashcodes)
        {
            var list = GetAllSummaryDetails()
                .OrderByDescending(s => s.IsAllTargets).ThenBy(s => s.Name)
                .Select(s => new SummaryDTO
                {
                    UniqueID = WebConstants.SUMMARY_ID_PREFIX + IdCodec.Encode(s.UniqueID),
                    Name = s.Name,
                    IsAllTargets = s.IsAllTargets,
                    CanClose = !s.IsAllTargets,
                    CanChangeTargets = !s.IsAllTargets,
                    Editable = true,
                    HasBeenUpdated = true,
                })
                .ToList();
            return Task.FromResult(list);
        }

        public Task<ISummary> CreateNewSummaryAsyc(string description) => Ping.CreateNewSummaryAsync(description);

        /// <summary>Registers a summary built elsewhere with the ping server (a new one with its name and hosts).</summary>
        public async Task AddSummary(ISummary summary)
        {
            if (summary == null || Ping.FindSummaryByUniqueID(summary.UniqueID) != null)
                return;
            ISummary created = await Ping.CreateNewSummaryAsync(summary.Name);
            foreach (ISummaryItem item in summary.Hosts ?? new List<ISummaryItem>())
                await created.AddHostAsync(item.CollectorID, item.HostID);
        }

        public Task RemoveSummary(string uniqueID) => Ping.DeleteSummaryAsync(uniqueID);

        /// <summary>Deletes the summary with this number (ISummary.ID).</summary>
        public Task RemoveSummary(long number)
        {
            string uniqueID = SummaryNumbers.Find(number, GetAllSummaryDetails().Select(s => s.UniqueID));
            return uniqueID == null ? Task.CompletedTask : Ping.DeleteSummaryAsync(uniqueID);
        }

        public Task RenameSummaryAsync(string summaryUniqueID, string newName) => Ping.RenameSummaryAsync(newName, summaryUniqueID);

        public Task DeleteSummaryAsync(string summaryUniqueID) => Ping.DeleteSummaryAsync(summaryUniqueID);

        #endregion

        #region Sessions

        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync() => Ping.GetAllStoredSessionsAsync();

        public async Task<WebSessionSnapshot[]> GetSessions(bool includeStored, string[] filterSessionIds)
        {
            ISessionSnapshot[] stored = includeStored ? await Ping.GetAllStoredSessionsAsync() ?? new ISessionSnapshot[0] : new ISessionSnapshot[0];
            return stored
                .Where(s => filterSessionIds == null || filterSessionIds.Contains(s.SessionID))
                .Select(s => new WebSessionSnapshot(s))
                .ToArray();
        }

        public Task<WebSessionSnapshot[]> GetSessionSnapshotList(string[] filterSessionIds) => GetSessions(true, filterSessionIds);

        /// <summary>Opens a stored session (or finds it open) and gives its collector.</summary>
        public async Task<ICollector> LoadSessionAsync(string sessionID)
        {
            ICollector open = await GetCollectorBySessionID(sessionID);
            if (open != null)
                return open;
            string collectorID = await Ping.LoadSessionAsync(sessionID);
            return string.IsNullOrEmpty(collectorID) ? null : await Ping.GetCollectorByIDAsync(collectorID);
        }

        public Task<ICollector> LoadSession(string sessionID) => LoadSessionAsync(sessionID);

        public Task<ICollector> LoadSessionByIDAsync(string webSessionID) => LoadSessionAsync(EntityId.A(webSessionID).A());

        public Task<string> DeleteSessionAsync(string sessionID) => Ping.DeleteSessionAsync(sessionID);

        public Task<long> GetSampleCountForSessionAsync(string sessionID, CancellationToken cancelToken) => Ping.GetSampleCountForSessionAsync(sessionID, cancelToken);

        /// <summary>Opens or deletes the listed sessions; an export is fetched by the client per session.</summary>
        public async Task PerformSessionListCommand(SessionListCommand command)
        {
            foreach (string id in command?.IDs ?? new string[0])
            {
                switch (command.Type)
                {
                    case SessionListCommandType.OPEN:
                        await LoadSessionAsync(id);
                        break;
                    case SessionListCommandType.DELETE:
                        await Ping.DeleteSessionAsync(id);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Comments

        public async Task<SessionComment> CreateSessionComment(SessionComment comment, ICollector session)
        {
            var model = new CommentModel { Contents = comment.Text, Date = comment.Timestamp };
            IComment created = await session.UpdateCommentAsync(model, CommentAction.Insert);
            comment.CommentID = created?.CommentID ?? model.CommentID;
            return comment;
        }

        public Task UpdateSessionComment(SessionComment comment, ICollector session)
        {
            var model = new CommentModel { CommentID = comment.CommentID, Contents = comment.Text, Date = comment.Timestamp };
            return session.UpdateCommentAsync(model, CommentAction.Update);
        }

        public Task DeleteSessionComment(long commentID, ICollector session)
        {
            return session.UpdateCommentAsync(new CommentModel { CommentID = commentID }, CommentAction.Delete);
        }

        public async Task<IEnumerable<WrappedComment>> GetSessionComments(ICollector session, DateTime startUtc, DateTime endUtc)
        {
            if (session == null)
                return Enumerable.Empty<WrappedComment>();
            IList<IComment> comments = await session.GetCommentsAsync() ?? new List<IComment>();
            return comments
                .Where(c => c.Date >= startUtc && c.Date < endUtc)
                .Select(c => new WrappedComment(session.SessionID, c))
                .ToList();
        }

        #endregion

        #region Trace files

        public Task PreparePP2Export(string sessionID, DateTime beginRange, DateTime endRange, out Stream outStream)
        {
            ICollector collector = GetCollectorBySessionID(EntityId.A(sessionID).A()).GetAwaiter().GetResult()
                ?? throw new SharedWebAPI.MainStructures.NotFoundException("No session " + sessionID);
            byte[] bytes = Ping.SavePP2Async(collector.CollectorID, beginRange, endRange, int.MaxValue, GetLicense().D()).GetAwaiter().GetResult();
            outStream = new MemoryStream(bytes ?? new byte[0], false);
            return Task.CompletedTask;
        }

        /// <summary>Loads a trace file as a new session beside <paramref name="session"/>; gives the bytes read.</summary>
        public async Task<int> ImportPP2File(Stream fileStream, ICollector session)
        {
            var buffer = new MemoryStream();
            await fileStream.CopyToAsync(buffer);
            byte[] bytes = buffer.ToArray();
            await Ping.LoadPP2Async(bytes, Guid.NewGuid().ToString(), 0, true, null, session?.OriginalTarget);
            return bytes.Length;
        }

        #endregion

        #region Sentinels

        public async Task<SentinelDTO[]> GetAgentsListWithDetails()
        {
            IEnumerable<ClientSentinelInfo> sentinels = await Ping.GetSentinels();
            return sentinels?.Select(s => new SentinelDTO(s)).ToArray() ?? new SentinelDTO[0];
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels() => Ping.GetSentinels();

        public Task<ClientSentinelInfo> CreateSentinel(string name) => Ping.CreateSentinel(name);

        public Task DeleteSentinel(string sentinelUniqueID, bool shouldUninstall) => Ping.DeleteSentinel(sentinelUniqueID, shouldUninstall);

        public Task ForceReconnect(string sentinelUniqueID) => Ping.ForceReconnect(sentinelUniqueID);

        /// <summary>Makes the sentinel reconnect, so it picks up its current configuration.</summary>
        public Task HandleForceUpdate(string sentinelUniqueID) => Ping.ForceReconnect(sentinelUniqueID);

        public Task UpdateSentinel(string sentinelUniqueID, string newName, bool isTemplate)
        {
            if (isTemplate)
                throw new Exception("A template's name cannot be changed here");
            return Ping.UpdateSentinelName(sentinelUniqueID, newName);
        }

        public Task UpdateSentinelName(string sentinelUniqueID, string newName) => Ping.UpdateSentinelName(sentinelUniqueID, newName);

        public Task<string> GetSentinelDownloadURI(string sentinelUniqueID) => Ping.GetSentinelConfigLink(sentinelUniqueID);

        public Task<string> GetSentinelConfigLinkID(string sentinelUniqueID) => Ping.GetSentinelConfigLinkID(sentinelUniqueID);

        #endregion

        #region Support

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog) => Ping.SendSupportTicket(name, email, problemStatement, webClientLog);

        public bool SendSentinelSupportTicketMessage(long sentinelID) => Ping.SendSentinelSupportTicketMessage(sentinelID);

        #endregion
    }
}
