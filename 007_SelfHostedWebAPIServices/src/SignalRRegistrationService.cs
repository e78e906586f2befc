using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Hubs;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Puts hub connections into the groups the broadcaster sends to: a session's (or
    /// session:host's) web ID for new samples and trace hops, a summary's web ID for its trace
    /// hops, the comment prefix plus a session's web ID for comment changes.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SignalRRegistrationService : ISignalRRegistrationService
    {
        public const string WISDOM_GROUP_PREFIX = "wisdom:";

        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _groupsByConnection = new ConcurrentDictionary<string, ConcurrentDictionary<string, byte>>();

        private readonly IHubContext<SharedSignalRHub> _hubContext;

        public SignalRRegistrationService(IHubContext<SharedSignalRHub> hubContext)
        {
            _hubContext = hubContext;
        }

        private async Task Join(string connectionId, string group)
        {
            await _hubContext.Groups.AddToGroupAsync(connectionId, group);
            _groupsByConnection.GetOrAdd(connectionId, _ => new ConcurrentDictionary<string, byte>())[group] = 0;
        }

        private async Task Leave(string connectionId, string group)
        {
            await _hubContext.Groups.RemoveFromGroupAsync(connectionId, group);
            if (_groupsByConnection.TryGetValue(connectionId, out var groups))
                groups.TryRemove(group, out _);
        }

        public Task RegisterForComments(string connectionId, string webSessionId) => Join(connectionId, SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + webSessionId);

        public Task RegisterToSummaryTraceHops(string connectionId, string webSummaryId) => Join(connectionId, webSummaryId);

        public Task RegisterForNewSamples(string connectionId, string session_host_id) => Join(connectionId, session_host_id);

        public Task UnregisterForComments(string connectionId, string webSessionId) => Leave(connectionId, SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + webSessionId);

        public Task UnregisterForSummaryTraceHops(string connectionId, string summaryId) => Leave(connectionId, summaryId);

        public Task UnregisterForNewSamples(string connectionId, string sessionId) => Leave(connectionId, sessionId);

        public Task RegisterForWisdom(string connectionId, string session_host_ID) => Join(connectionId, WISDOM_GROUP_PREFIX + session_host_ID);

        public Task UnregisterForWisdom(string connectionId, string session_host_ID) => Leave(connectionId, WISDOM_GROUP_PREFIX + session_host_ID);

        public Task OnConnectedAsync(HubCallerContext context)
        {
            _groupsByConnection.GetOrAdd(context.ConnectionId, _ => new ConcurrentDictionary<string, byte>());
            return Task.CompletedTask;
        }

        public async Task OnDisconnectedAsync(HubCallerContext context, Exception ex)
        {
            if (_groupsByConnection.TryRemove(context.ConnectionId, out var groups))
            {
                foreach (string group in groups.Keys)
                    await _hubContext.Groups.RemoveFromGroupAsync(context.ConnectionId, group);
            }
        }
    }
}
