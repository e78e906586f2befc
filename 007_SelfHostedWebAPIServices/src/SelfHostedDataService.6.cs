/*
 * Adapts the ping server service's stored sessions and summaries for the web interface.
 * GetSessions pulls every stored session from that service, keeps those whose ID passes the
 * optional filter and maps each one to a listing snapshot. GetTotalSampleCount and
 * ExecuteSessionsCommand pass session IDs through to the same service, and GetSummary searches the
 * full summary list for one id. No state is kept between calls apart from the shared service
 * reference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ScreenService.Models;
using SharedWebAPI.Models;
using SelfHostedWebAPI.Models;
using MagHubShared.Generated;
using MagHubShared;
using System.Threading;
using Seldevel.Pingman;
using Pingman;
using Seldevel.Persistence;
using Seldevel.Utils;
using SelfHostedWebAPI.Apps.PingmanTools;
using SelfHostedWebMigrations.Migrations;
using System.Collections.Immutable;
using Seldevel.Generated;
using Guid = Seldevel.Pingman.Guid;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using SharedWebAPI.Services.Models;
using System.Diagnostics.CodeAnalysis;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>
        /// A null filter returns every stored session, but an empty array returns none, because
        /// Contains never matches; IDs are compared as exact strings.
        /// </summary>
        public async Task<WebSessionSnapshot[]> GetSessions(string[] filterSessionIds = null)
        {
            var agentList = await GetAgentsListWithDetails();

            // Data, SessionInfoExpanded, TrialSettings, ResponseTrialPings and Sessions are left
            // null, so only the text forms are copied. SelectedPing keeps the stored value only
            // when its MinValue is non-zero and its Duration is positive; a stored MinValue of 0.0
            // uses PingReceiverSummary.MaxR01Pings over the receiver's R01Summaries instead.
            // ID_Block is built as the aliased Seldevel.Pingman.Guid, not System.Guid.
            return (await _selfHostedPingServerService.GetAllStoredSessionsAsync())
                .Where(s => filterSessionIds == null || filterSessionIds.Contains(s.ID))
                .Select(
                    s => new WebSessionSnapshot
                    {
                        ID = s.ID,
                        Data = null,
                        ObserverScreen = s.ObserverScreen,
                        ResponderScreen = s.ResponderScreen,
                        SessionInfo = s.SessionInfo,
                        SessionInfoExpanded = null,
                        SessionInfoText = s.SessionInfoText,
                        Started = s.Started,
                        SummaryText = s.SummaryText,
                        TrialSettings = null,
                        TrialSettingsText = s.TrialSettingsText,
                        PingSender = s.PingSender,
                        PingReceiver = s.PingReceiver,

                        Archived = s.Archived,

                        Recorded = s.Recorded,
                        SelectedPing = s.SelectedPing.MinValue != 0.0 && s.SelectedPing.Duration > 0 ? s.SelectedPing : PingReceiverSummary.MaxR01Pings(s.PingReceiver.R01Summaries),
                        ResponseTrialPings = null,

                        Sessions = null,
                        ID_Scenario = s.Scenario.UniqueID,
                        ID_Block = new Guid(s.Scenario._Block.UniqueID),

                        UniqueID = s.UniqueID
                    }
                ).ToArray();
        }
        /// <returns>
        /// The total number of samples in the ping data.
        /// </returns>
        public async Task<long> GetTotalSampleCount(string sessionID, CancellationToken cancellationToken = default)
        {
            // The cancellation token is forwarded unchanged, so cancelling it ends the count query
            // in the service.
            return await _selfHostedPingServerService.GetSampleCountForSessionAsync(sessionID, cancellationToken);
        }
        public async Task ExecuteSessionsCommand(SessionListCommand command)
        {
            if (command.Type == SessionListCommandType.Delete)
                foreach (var id in command.IDs)
                    await _selfHostedPingServerService.LoadSessionAsync(id);

            else if (command.Type == SessionListCommandType.Archive)
                foreach (var id in command.IDs)
                    await _selfHostedPingServerService.DeleteSessionAsync(id);

            else if (command.Type != SessionListCommandType.Unarchive)
                throw new Exception(string.Format("Invalid command: {0}", command.Type));
        }

        public async Task<SummaryDTO> GetSummary(string summaryId)
        {
            // Reloads the whole summary list on each call and scans it in order. It returns the
            // first match when ids repeat and the type's default when none matches.
            return (await GetSummaries()).FirstOrDefault(s => s.UniqueID == summaryId);
        }
	}
}
