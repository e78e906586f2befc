using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.SignalR;

using SelfHostedWebAPI.Identity;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

using Seldevel.Controller;
using Seldevel.PacketGenerator;
using Seldevel.Model;
using Seldevel.Entities;
using Seldevel.Persistence;
using Seldevel.Settings;

using Identifiers;
using Resolvers;
using Targets;
using Text;

namespace SelfHostedWebAPI.Services
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public partial class SelfHostedDataService : IWebDataService
    {
        private readonly SelfHostedPingServerService _selfHostedPingServerService;
        private readonly SelfHostedEventBroadcastingService _eventBroadcastingService;

        private readonly IHttpContextAccessor _httpContextAccessor;

        private readonly ServiceResolver _resolver;

        private readonly ILogger _logger;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly WebInterfaceContext _context;
        private readonly CurrentUserService _currentUserService;
        private readonly SelfHostedLiveShareAuthenticationHandler _liveShareAuthHandler;

        private bool localPingEngineEnabled;

        public bool UseLocalPingEngine
        {
            get { return localPingEngineEnabled; }
            set { localPingEngineEnabled = value; }
        }



        public SelfHostedDataService(SelfHostedPingServerService selfHostedPingServerService, SelfHostedEventBroadcastingService eventBroadcastingService, IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor, ServiceResolver resolver, ILogger<SelfHostedDataService> logger, UserManager<ApplicationUser> userManager)
        {
            _selfHostedPingServerService = selfHostedPingServerService;
            _eventBroadcastingService = eventBroadcastingService;
            _httpContextAccessor = httpContextAccessor;
            _resolver = resolver;
            _logger = logger;
            _userManager = userManager;
            _context = serviceProvider.GetService<WebInterfaceContext>();
            _currentUserService = serviceProvider.GetService<CurrentUserService>();
            _liveShareAuthHandler = serviceProvider.GetService<SelfHostedLiveShareAuthenticationHandler>();
        }

        #region Web Methods

        #region Host details

        public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution, System.Threading.CancellationToken cancelToken)
        {
            string idCollectorPart = null;
            string idRoutePart = null;
            long routeID = -1;
            long collectorID = -1;
            long summaryId = -1;

            if (string.IsNullOrEmpty(targetId))
                return new DataPointBucketResult() { DataPoints = new DataPoint[] { } };

            if (targetId.StartsWith(WebConstants.SUMMARY_ID_PREFIX))
            {
                var sumResult = long.TryParse(targetId.Remove(0, 4), out summaryId);

            }
            else
            {
                var idParts = targetId.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (idParts.Length == 2)
                {
                    idCollectorPart = idParts[0];
                    idRoutePart = idParts[1];
                }
                else if (idParts.Length == 1)
                {
                    idCollectorPart = idParts[0];
                    idRoutePart = "0"; // this is base route on live trace graph
                }
                else
                {
                    throw new Exception("Invalid ID");
                }

                var parseResult = long.TryParse(idCollectorPart, out collectorID);
                if (parseResult == false)
                {
                    return new DataPointBucketResult() { DataPoints = new DataPoint[] { } };
                }
                parseResult = long.TryParse(idRoutePart, out routeID);
                if (parseResult == false)
                {
                    return new DataPointBucketResult() { DataPoints = new DataPoint[] { } };
                }
            }

            var update = new DataPointBucketResult();
            foreach (var segment in ServiceResolver.GetDataPointIntervals((float)periodSeconds, (float)(endTime - startTime).TotalSeconds, allowLowResolution))
            {
                cancelToken.ThrowIfCancellationRequested();

                DataPointBucket[] buckets;

                if (routeID >= 0 && collectorID >= 0)
                    buckets = await _selfHostedPingServerService.GetDataPointBuckets(idCollectorPart, idRoutePart, startTime, endTime, collectorID, routeID, segment, includeJitter);
                else
                    buckets = await _selfHostedPingServerService.GetSummaryDataPointBuckets(targetId.Remove(0, 4), startTime, endTime, segment, includeJitter);

                update.AddDataPointBuckets(targetId, periodSeconds, startTime, endTime, buckets);
            }
            return update;
        }

        public Task<DisplaySettingsDTO> GetDisplaySettings(string configId)
        {
            var config = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(c => c.ID == configId);
            if (config == null)
            {
                configId = _selfHostedPingServerService.GetDefaultConfigID();
                config = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(c => c.ID == configId);
            }

            var clientSettings = _selfHostedPingServerService.GetClientSettings();
            var clientConfig = clientSettings.Configurations.FirstOrDefault(c => c.ID == configId);
            if (clientConfig == null)
            {
                clientConfig = new ClientConfiguration((SharedConfiguration)config.Shared);
                clientConfig.ID = config.ID;
                clientSettings.Configurations.Add(clientConfig);
            }
            else
            {
                clientConfig.Shared = config.Shared;
                clientConfig.DisplaySettings.BaseConfiguration = (BaseConfiguration)config;
            }
            clientConfig.Name = config.Name;

            return Task.FromResult(new DisplaySettingsDTO(clientConfig.DisplaySettings));
        }

        public bool GetIsMagneto()
        {
            return _selfHostedPingServerService.IsMagnetoEnabled();
        }

        #endregion

        public async Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID, System.Threading.CancellationToken cancelToken)
        {
            if (listType == ListType.Target)
                return await _selfHostedPingServerService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID, cancelToken);
            IRowUpdate summaryData;
            var dtos = await _selfHostedPingServerService.BuildTraceGraphRowsDTO(out summaryData, requests, columnNames, listType, uniqueID, cancelToken);
            IRowUpdateRequest[] sentinelRequests = requests.Where(r => r.ID.StartsWith("datacenter;")).ToArray();
            var sentinelRows = new List<TraceGraphRowDTO>((await _selfHostedPingServerService.BuildTraceGraphRowsDTO(sentinelRequests, columnNames, ListType.Target, uniqueID, cancelToken)).Rows);
            dtos = dtos.Concat(sentinelRows).ToArray();
            return new TraceGraphRowsDTO(dtos, summaryData, System.DateTime.Now);
        }

        public ColumnDefDTO[] GetColumnDefs(string uniqueID)
        {
            return uniqueID.StartsWith(WebConstants.SUMMARY_ID_PREFIX, StringComparison.OrdinalIgnoreCase)
                ? _selfHostedPingServerService.GetSummaryColDefs(uniqueID).Select(ColumnDefDTO.FromColumnDef).ToArray()
                : _selfHostedPingServerService.GetTargetColDefs(uniqueID).Select(ColumnDefDTO.FromColumnDef).ToArray();
        }

        #region Session Commands

        public async Task TraceFinalHopOnly(string[] ids)
        {
            if (ids == null)
                return;

            for (int i = 0; i < ids.Length; i++)
            {
                var id = ids[i].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];
                var collector = await GetCollector(id);

                var startDate = DateTime.Now;
                await collector.TraceFinalHopOnly(startDate, DateTime.Now);

                await collector.PersistAll();

                var update = new WebUpdate
                {
                    HostUpdates = collector.GetCurrentHosts().Where(h => h.IsFinalHop).ToDictionary(h => h.DbId.ToString(), h => GetClientHostDataDTO(h)),
                    TargetUpdates = new Dictionary<string, TargetDTO>() { { id, GetClientTargetDTO(collector.TargetHost, true, true) } }
                };
                _previousUpdates[id] = update;

                Dictionary<string, WebUpdate> updatesToBroadcast = new Dictionary<string, WebUpdate>();
                updatesToBroadcast[id] = update;

                _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
            }
        }
        #endregion

        public async Task ReresolveHost(string ID)
        {
            _logger.LogInformation("Reresolving known host " + ID);
            var host = await _selfHostedPingServerService.FindHostByID(ID);

            if (host == null)
                return;

            _selfHostedPingServerService.IdleReresolveHost(host);
        }
        public async Task UpdateHostValue(string ID, string key, string value)
        {
            _logger.LogInformation("updating key " + key + " to " + value + " on host " + ID);
            var host = await _selfHostedPingServerService.FindHostByID(ID);

            if (host == null)
                return;

            var updatedPropHost = Seldevel.Model.StaticResources.RuntimeHostPropertyUpdater.UpdateRuntimeHost(host, key, value) as Seldevel.Model.RuntimeHost;
            if (updatedPropHost != null)
            {
                Seldevel.Model.RuntimeHost.Persist(updatedPropHost);
                return;
            }

            Type hostType = Type.GetType(Seldevel.Model.Host.HOST_RUNTIME_TYPE);
            IHost runtimeHost = hostType.GetProperty(key) != null ? host : host.SharedHost;
            _logger.LogWarning("Setting Host Value " + key + " with value " + value + " id " + ID);
            UpdatePropertyValueFromStringValue(host.SharedHost, key, value);
        }

#if REPEATED_MEMBER // CreateCollector, CreateCollectorAsync: built from SelfHostedDataService.4.cs (the fuller: resolves the name, sets persistence)
        private async Task<ICollector> CreateCollector(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
        {
            System.Net.IPAddress ipAddr;
            if (Seldevel.Controller.IPHelper.IsValid(targetName, out ipAddr))
            {
                ICollector collector = await _selfHostedPingServerService.FindOrCreateCollectorByIPAddress(ipAddr, configId, traceInterval == null ? null : (TimeSpan?)TimeSpan.FromSeconds((double)traceInterval));

                return collector;
            }
            else
            {
                return await CreateCollectorAsync(targetName, ipAddr, null, configId, TimeSpan.FromSeconds(traceInterval ?? GlobalWinInfo.CurrentClientSettings.DefaultTraceRate), agentId);
            }
        }
        private async Task<ICollector> CreateCollectorAsync(string targetName, IPAddress targetIP, TargetInfo targetInfo, string configId, TimeSpan traceIntervalTimeSpan, long? agentId = null)
        {
            return await _selfHostedPingServerService.FindOrCreateCollectorByTargetInfo(targetName ?? targetIP.ToString(), targetInfo, configId, traceIntervalTimeSpan, agentId);
        }
#endif

        public async Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
        {
            _logger.LogInformation("creating a new trace for " + targetName);

            ICollector collector = await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode);

            return collector.ID.ToString();
        }

        public async Task<string> ResetAndRestart(string sessionId)
        {
            _logger.LogInformation("calling reset and restart on " + sessionId);
            var idParts = sessionId.Split(':');

            return (await ResetAndRestart(idParts))?.ID.ToString();
        }

        public Task<bool> RebuildSessionOnAgent(string sessionId, bool createAllNewRoutes)
        {
            throw new NotImplementedException(StringTable.GetString29());
        }

        private async Task<UserPermissionType> UserPermission(ICollector collector)
        {
            string email = await _currentUserService.GetCurrentUserEmailAsync();

            return await _context.GetUserPermissionLevel(email, collector.ID);
        }

#if REPEATED_MEMBER // ResetAndRestart(string[]): built from SelfHostedDataService.5.cs (the fuller: closes and recreates with the same settings)
        private async Task<ICollector> ResetAndRestart(string[] idParts)
        {
            var collector = await GetCollector(idParts[0]);
            if (collector == null)
                return null;

            var permission = await UserPermission(collector);
            if (permission != UserPermissionType.Admin)
                return null;

            await collector.RestartTrace();

            return collector;
        }
#endif

        public async Task ResetAndRestartForSummary(string[] sessionIds, string summaryId)
        {
            _logger.LogInformation("calling reset and restart for summary " + summaryId);
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(summaryId);

            foreach (var session in sessionIds)
            {
                var idParts = session.Split(':');

                var collector = await GetCollector(idParts[0]);
                if (collector == null)
                    continue;

                var permission = await UserPermission(collector);
                if (permission == UserPermissionType.Read)
                    continue;

                if (summary.TryGetSentinelIDForCollector(collector, out var sentId))
                {
                    await _selfHostedPingServerService.RestartTraceOnAgent(sentId, collector);
                    continue;
                }

                await collector.RestartTrace();
            }
        }

        public async Task AddToSummary(string summaryId, string sessionId)
        {
            _logger.LogInformation("adding to summary " + summaryId + " for " + sessionId);
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(summaryId);
            var collector = await GetCollector(sessionId);

            var permission = await _context.GetUserPermissionLevel(_currentUserService.GetCurrentUserEmail(), collector.ID);
            if (permission == UserPermissionType.Read)
                return;

            summary.AddSession(collector);
        }

        public async Task<string> CreateSummary(string description = "", bool isSidekick = false)
        {
            _logger.LogInformation("creating a new summary with description " + description);

            if (IsValidSummaryEmail(description))
                description = WebConstants.EMAIL_KEYWORD + description;

            var summary = await BuildSummaryAsync(description);
            _selfHostedPingServerService.AddSummary(summary);

            return WebConstants.SUMMARY_ID_PREFIX + summary.ID;
        }

#if REPEATED_MEMBER // BuildSummaryAsync: built from SelfHostedDataService.5.cs (creates the summary in the ping server)
        private async Task<ISummary> BuildSummaryAsync(string description)
        {
            var email = await _currentUserService.GetCurrentUserEmailAsync();
            return new RuntimeSummary(description, DateTime.UtcNow, RuntimeSharedSummary.CreateEncodedUri(email));
        }
#endif

        private ISummary GetPingServerSummary(string webSummaryId)
        {
            var summaryId = webSummaryId.StartsWith(WebConstants.SUMMARY_ID_PREFIX)
                ? IdCodec.Decrypt(webSummaryId.Remove(0, 4))
                : webSummaryId;
            return _selfHostedPingServerService.FindSummaryByUniqueID(summaryId);
        }

        private async Task<ICollector> GetCollector(string sessionID)
        {
            var collector = string.IsNullOrEmpty(sessionID) ? null : await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);

            if (collector == null)
                return null;

            if (await UserPermission(collector) == UserPermissionType.None)
                collector.RemoveDueToLackingPermission();

            return collector;
        }

        #region Settings

        public async Task<Seldevel.Persistence.SentinelDTO[]> GetAgentsListWithDetails()
        {
            return await _selfHostedPingServerService.GetAgentsListWithDetails();
        }
        public Task<ClientSentinelInfo> CreateAgent(string name, bool isTemplate, bool isSidekick = false)
        {
            if (isTemplate)
                throw new Exception("Agents not allowed to save themselves as templates");
            return _selfHostedPingServerService.CreateSentinel(name);
        }

        public Task DeleteAgent(string sentinelId, bool shouldUninstall)
        {
            return _selfHostedPingServerService.DeleteSentinel(sentinelId, shouldUninstall);
        }

        public async Task ForceReconnect(string sentinelId)
        {
            await _selfHostedPingServerService.HandleForceUpdate(sentinelId);
        }

        public async Task<string> AgentDownloadLink(string agentId)
        {
            return await _selfHostedPingServerService.GetSentinelDownloadURI(agentId);
        }
        public bool GetDisplayCloudConnectPage()
        {
            return _selfHostedPingServerService.GetDisplayCloudConnectPage();
        }

        public async Task UpdateSentinel(string sentinelUniqueID, string newName, bool isTemplate)
        {
            await _selfHostedPingServerService.UpdateSentinel(sentinelUniqueID, newName, isTemplate);
        }
        public Task<string> ParseAgentNameExample(string template)
        {
            throw new NotImplementedException();
        }
        public Task SendFeedback(string feedback)
        {
            throw new NotImplementedException();
        }

        public Task SendSupportTicket(string name, string email, string problemStatement, string subject, string webClientLog)
        {
            _selfHostedPingServerService.SendSupportTicket(name, email, problemStatement, webClientLog);
            return Task.CompletedTask;
        }

        public void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log)
        {
            SendSupportTicket(name, email, problem, WebConstants.EMPTY_STRING, log);
            _selfHostedPingServerService.SendSentinelSupportTicketMessage(sentinelID);
        }

        #endregion

        public async Task<WebSessionSnapshot[]> GetSessionsList(string[] filterSessionIds)
        {
            return await _selfHostedPingServerService.GetSessionSnapshotList(filterSessionIds);
        }

        public async Task<long> GetSampleCountForSession(string sessionID, System.Threading.CancellationToken cancellationToken = default)
        {
            PersistentDataBroker dbc = new PersistentDataBroker();
            return await dbc.SamplesCount(sessionID, 0, cancellationToken: cancellationToken);
        }

        public async Task PerformSessionListCommand(SessionListCommand command)
        {
            await _selfHostedPingServerService.PerformSessionListCommand(command);
        }
        public string GetDefaultConfigID()
        {
            return _selfHostedPingServerService.GetDefaultConfigID();
        }
        public Task<string> GetDefaultConfigIDAsync()
        {
            return Task.FromResult(_selfHostedPingServerService.GetDefaultConfigID());
        }

        public Task<ICollector> GetCollectorBySessionId(string sessionId)
        {
            return _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
        }

        public async Task<SummaryDTO> GetSummary(string summaryId)
        {
            var summary = _selfHostedPingServerService.FindSummaryByUniqueID(summaryId);

            return summary == null ? null : new SummaryDTO(summary);
        }

        public ScreenDTO LoadSettingsPage(string screenName, string empty)
        {
            var query = _selfHostedPingServerService.LoadSettingsPage(screenName, empty);
            return new ScreenDTO()
            {
                html = query.HTML,
                serializedTraits = query.SerializedTraits
            };
        }

        public Task<List<SettingsDTO>> GetConfigurations()
        {
            var configs = _selfHostedPingServerService.GetConfigurations();

            List<SettingsDTO> retList = new List<SettingsDTO>();
            for (int i = 0; i < configs.Count(); i++)
            {
                retList.Add(new SettingsDTO()
                {
                    id = configs[i].ID,
                    name = configs[i].Name
                });
            }

            return Task.FromResult(retList);
        }

#if REPEATED_MEMBER // GetPage: built from SelfHostedDataService.7.cs (the fuller: builds the screen request and adds collector metrics)
        /// <returns>An IScreenResponse</returns>
        public async Task<ScreenService.IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
        {
            return await _selfHostedPingServerService.GetPage(screenName, requestParams, workingState, editableSettings);
        }
#endif

        public async Task<SummaryDTO> NewSummary(string name)
        {
            return (await CreateSummary(name)) is var id && id == null ? null : await GetSummary(id);
        }

        public async Task AddHostToSummary(string hostQuery, string summaryId)
        {
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(summaryId);

            var host = await _selfHostedPingServerService.FindHostByQuery(hostQuery);
            if (host == null)
                throw new ArgumentException("Invalid hostQuery: " + hostQuery, nameof(hostQuery));

            await summary.AddHost(host.SharedHost);

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[WebConstants.SUMMARY_ID_PREFIX + summary.ID] = new WebUpdate
            {
                SummaryUpdates = new Dictionary<string, SummaryDTO>
                {
                    { summaryId, new SummaryDTO(summary) }
                }
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task RemoveHostFromSummary(string hostQuery, string summaryId)
        {
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(summaryId);

            var host = await _selfHostedPingServerService.FindHostByQuery(hostQuery);
            if (host == null)
                throw new ArgumentException("Invalid hostQuery: " + hostQuery, nameof(hostQuery));

            await summary.RemoveHost(host.SharedHost);

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[WebConstants.SUMMARY_ID_PREFIX + summary.ID] = new WebUpdate
            {
                SummaryUpdates = new Dictionary<string, SummaryDTO>
                {
                    { summaryId, new SummaryDTO(summary) }
                }
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task RenameSummary(string webSummaryId, string newName)
        {
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(webSummaryId);

            if (IsValidSummaryEmail(newName))
                newName = WebConstants.EMAIL_KEYWORD + newName;

            summary.Description = newName;

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[WebConstants.SUMMARY_ID_PREFIX + summary.ID] = new WebUpdate
            {
                SummaryUpdates = new Dictionary<string, SummaryDTO>
                {
                    { WebConstants.SUMMARY_ID_PREFIX + summary.ID, new SummaryDTO(summary) }
                },
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task CloseSummary(string webSummaryId)
        {
            RuntimeSummary summary = (RuntimeSummary)GetPingServerSummary(webSummaryId);
            if (summary == null)
                return;

            await summary.PersistAll();

            _selfHostedPingServerService.RemoveSummary(summary.ID);

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[WebConstants.SUMMARY_ID_PREFIX + summary.ID] = new WebUpdate
            {
                SummaryUpdates = new Dictionary<string, SummaryDTO>
                {
                    {
                        WebConstants.SUMMARY_ID_PREFIX + summary.ID,
                        null
                    }
                },
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task CloseSession(string webId, string[] excludeRemovalFromSummaryIdList = null)
        {
            var sessionID = webId.Split(':')[0];

            RuntimeCollector collector;

            if (excludeRemovalFromSummaryIdList != null)
            {
                long[] excludeRemovalFromSummaryIds = new long[excludeRemovalFromSummaryIdList.Length];
                int i = 0;
                foreach (var sumID in excludeRemovalFromSummaryIdList)
                {
                    var id = GetPingServerSummary(sumID)?.ID;
                    if (id != null && id.Value > 0)
                        excludeRemovalFromSummaryIds[i]= id.Value;
                    i++;
                }

                collector = (RuntimeCollector)await _selfHostedPingServerService.RemoveCollector(sessionID, excludeRemovalFromSummaryIds: excludeRemovalFromSummaryIds);
            }
            else
                collector = (RuntimeCollector)await _selfHostedPingServerService.RemoveCollector(sessionID, null);

            if (collector == null)
                return;

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[sessionID] = new WebUpdate
            {
                TargetUpdates = new Dictionary<string, TargetDTO>
                {
                    {
                        sessionID,
                        null
                    }
                },
                SummaryRemovals = collector.SummaryIDs.Select(id => WebConstants.SUMMARY_ID_PREFIX + id).ToList(),
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task UpdateConfigForCollector(string webId, string configId)
        {
            var sessionID = webId.Split(':')[0];
            var collector = await GetCollector(sessionID);

            if (collector == null)
                return;

            _selfHostedPingServerService.UpdateConfiguration(collector, configId);

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[sessionID] = new WebUpdate
            {
                TargetUpdates = new Dictionary<string, TargetDTO>
                {
                    {
                        sessionID,
                    GetClientTargetDTO(collector.TargetHost, true, false)
                    }
                },
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task UpdateTraceIntervalForCollector(string webId, TimeSpan newTraceInterval)
        {
            var sessionID = webId.Split(':')[0];
            var collector = await GetCollector(sessionID);

            if (collector == null)
                return;

            await _selfHostedPingServerService.UpdateTraceInterval(collector, newTraceInterval);

            var updatesToBroadcast = new Dictionary<string, WebUpdate>();
            updatesToBroadcast[sessionID] = new WebUpdate
            {
                TargetUpdates = new Dictionary<string, TargetDTO>
                {
                    {
                        sessionID,
                        GetClientTargetDTO(collector.TargetHost, false, false)
                    }
                },
            };
            _eventBroadcastingService.BroadcastEventToClients(updatesToBroadcast);
        }

        public async Task<List<SummaryDTO>> GetSummaries()
        {
            var sums = await _selfHostedPingServerService.GetSummaries(_eventBroadcastingService.Hashcodes);
            for (int i = 0; i < sums.Count; i++)
            {
                if (_eventBroadcastingService.Hashcodes.Contains(sums[i].UniqueID))
                    sums[i].HasBeenUpdated = false;
            }

            return sums;
        }


        public Task<string[]> GetTraceHistory()
        {
            return Task.FromResult(_selfHostedPingServerService.GetTraceHistory());
        }

        public Seldevel.Licensing.ILicense GetLicense()
        {
            return _selfHostedPingServerService.GetLicense();
        }

        public Task<string> GetSharePageForCollector(string sessionId)
        {
            return _selfHostedPingServerService.GetSharePageForCollector(sessionId);
        }

        public Task<List<IPacketGenInfo>> GetPacketConfigs()
        {
            return Task.FromResult(_selfHostedPingServerService.GetPacketConfigs());
        }

        public Task<List<INetworkInterfaceData>> GetNetworkInterfaces()
        {
            return Task.FromResult<List<INetworkInterfaceData>>(_selfHostedPingServerService.GetNetworkInterfaces());
        }

        #endregion
    }
}
