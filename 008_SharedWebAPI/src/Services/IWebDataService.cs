using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SharedWebAPI.Models;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// The data behind the web interface, as the SignalR hub asks for it: graph buckets, grid
    /// rows and columns, comments, traces started and restarted, summaries, agents, sessions.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public interface IWebDataService
    {
        Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution, CancellationToken cancelToken = default);

        Task<IEnumerable<CommentDTO>> GetCommentsForSession(string sessionWebId, DateTime startDate, DateTime endDate);

        ColumnDefDTO[] GetColumnDefs(string uniqueID);

        Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID, CancellationToken cancelToken);

        Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null);

        Task<string> ResetAndRestart(string sessionId);

        Task ResetAndRestartForSummary(string[] sessionIds, string summaryId);

        Task AddToSummary(string summaryId, string sessionId);

        Task<string> GetDefaultConfigIDAsync();

        Task<DisplaySettingsDTO> GetDisplaySettings(string configId);

        bool GetIsMagneto();

        Task TraceFinalHopOnly(string[] ids);

        Task ReresolveHost(string ID);

        Task UpdateHostValue(string ID, string key, string value);

        Task<ClientSentinelInfo> CreateAgent(string name, bool isTemplate, bool isSidekick = false);

        Task DeleteAgent(string sentinelId, bool shouldUninstall);

        Task ForceReconnect(string sentinelId);

        Task<string> CreateSummary(string description = "", bool isSidekick = false);

        Task<string> BuildSummary(string description);

        Task<string> AgentDownloadLink(string agentId);

        bool GetDisplayCloudConnectPage();

        Task UpdateSentinel(string sentinelUniqueID, string newName, bool isTemplate);

        Task SendSupportTicket(string name, string email, string problemStatement, string subject, string webClientLog);

        Task<WebSessionSnapshot[]> GetSessionsList(string[] filterSessionIds = null);

        Task<long> GetSampleCountForSession(string sessionID, CancellationToken cancellationToken = default);

        Task<CommentDTO> CreateComment(CommentDTO newComment);

        Task UpdateComment(CommentDTO updatedComment);

        Task DeleteComment(string sessionWebId, long commentId);

        Task<List<SummaryDTO>> GetSummaries();

        Task<SummaryDTO> GetSummary(string summaryId);
    }
}
