using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Targets;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using WebSessionSnapshot = SharedWebAPI.Models.WebSessionSnapshot;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>
        /// Closes the collector for the given session ID parts and creates a new one with the same settings.
        /// </summary>
        /// <param name="idParts">The split session ID; the first part identifies the collector.</param>
        /// <returns>The newly created collector.</returns>
        private async Task<ICollector> ResetAndRestart(string[] idParts)
        {
            ICollector collector = await GetCollector(idParts.First());
            string configurationId = await collector.GetConfigurationIDAsync();
            TimeSpan traceInterval = await collector.GetTraceIntervalAsync();
            string originalTarget = collector.GetOriginalTargetWithAlias();
            SessionPersistenceMode persistenceMode = await collector.GetPersistenceModeAsync();
            long traceLimit = collector.GetTraceLimit();
            await collector.CloseAsync(false);
            return await CreateCollector(originalTarget, configurationId, traceInterval.TotalMilliseconds, traceLimit, (byte)persistenceMode);
        }

        public async Task LinkServer(string summaryId, string[] sessionIds)
        {
            ISummary summary = GetPingServerSummary(summaryId);

            foreach (var sessionID in sessionIds)
            {
                ICollector collector = await ResetAndRestart(sessionID.Split(new[] { ParsedSummaryId.SessionIDSeparator }, StringSplitOptions.None));

                if (!summary.IsValid())
                {
                    await summary.AddHostAsync(collector.OriginalTargetWithAlias, collector.GetHostInfo().HostID);
                }
            }
        }
        public async Task LinkServer(string summaryId, string sessionId)
        {
            ISummary summary = GetPingServerSummary(summaryId);

            if (!summary.IsValid())
            {
                var sessionIDParts = sessionId.Split(new[] { ParsedSummaryId.SessionIDSeparator }, StringSplitOptions.None);
                ICollector collector = await GetCollector(sessionIDParts.First());
                await summary.AddHostAsync(collector.GetTarget(), int.Parse(sessionIDParts.ElementAtOrDefault(1) ?? "-1"));
            }
        }

        async Task<string> IWebDataService.BuildSummary(string description)
        {
            return new ParsedSummaryId((await BuildSummaryAsync(description)).ID, SummaryFormat.Summary).Encode();
        }
        private async Task<ISummary> BuildSummaryAsync(string description)
        {
            return await _selfHostedPingServerService.CreateNewSummaryAsyc(description);
        }

        #region Host/observer methods

        /// <summary>
        /// Gets the available sessions, optionally limited to the given session IDs.
        /// </summary>
        /// <returns>The matching sessions, each with the name of the sentinel that runs it.</returns>
        public async Task<WebSessionSnapshot[]> GetWebSessions(string[]? filterSessionIds = null, DateTimeOffset? startTime = null, DateTimeOffset? endTime = null)
        {
            SentinelDTO[]? agentList = await GetSentinels();
            var sessions = await _selfHostedPingServerService.GetSessions(true , filterSessionIds);

            var webSessions = sessions
                .Where(s =>
                {
                    return filterSessionIds == null || filterSessionIds.Contains(s.ID);
                })
                .Select(s =>
                {
                    WebSessionSnapshot webSessionSnapshot = new(s);
                    if (string.IsNullOrEmpty(s.SentinelUniqueID))
                    {
                        webSessionSnapshot.SentinelName = Program.DefaultControllerName;
                    }
                    else
                    {
                        var agent = agentList?.FirstOrDefault(a => a.UniqueID == s.SentinelUniqueID);
                        if (agent == null)
                        {
                            webSessionSnapshot.SentinelName = $"[Unknown sentinel with ID: {s.SentinelUniqueID}]";
                        }
                        else
                        {
                            webSessionSnapshot.SentinelName = agent.Name;
                        }
                    }
                    return webSessionSnapshot;
                })
                .ToArray();

            return webSessions;
        }

        /// <summary>
        /// Gets the sentinels.
        /// </summary>
        public async Task<SentinelDTO[]?> GetSentinels()
        {
            IEnumerable<ClientSentinelInfo>? agentInfos = await _selfHostedPingServerService.GetSentinels();
            if (agentInfos == null) { return null; }  
            return agentInfos.Select(a => new SentinelDTO(a)).ToArray();
        }

        #endregion  Host/observer methods


#if REPEATED_MEMBER // GetCollector, ForceReconnect: built from SelfHostedDataService.cs (GetCollector there checks the user's permission)
        public async Task<ICollector> GetCollector(string sessionID)
        {
            ICollector? collector = await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);
            if (collector == null) { throw new Exception($"Collector with session ID: {sessionID} not found."); }
            return collector;
        }



        /// <summary>
        /// Disconnects and reconnects the sentinel with the given unique ID.
        /// </summary>
        /// <param name="sentinelId">The unique ID for the sentinel to reconnect.</param>
        public async Task ForceReconnect(string sentinelId)
        {
            await _selfHostedPingServerService.ForceReconnect(sentinelId);
        }
#endif

        public async Task<string> GetSentinelConfigLinkID(string agentId)
        {
            return ParsedSummaryId.BuildFullSentinelConfigSessionID(await _selfHostedPingServerService.GetSentinelConfigLinkID(agentId));
        }

        /// <summary>
        /// Changes a sentinel's name.
        /// </summary>
        /// <param name="sentinelUniqueID">The sentinel to change.</param>
        /// <param name="newName">The new name for the sentinel.</param>
        /// <param name="isTemplate">Whether the session is a template, in which case the name can't be changed.</param>
        public async Task UpdateSentinelName(string sentinelUniqueID, string newName, bool isTemplate)
        {
            if (isTemplate)
            {
                throw new Exception("Can't change the local sentinel name for this session because this is not a live server remote");
            }
            await _selfHostedPingServerService.UpdateSentinelName(sentinelUniqueID, newName);
        }
    }
}
