/*
 * Pushes change notifications to connected SignalR clients through the injected hub context. Each
 * public method picks an audience (every client, a group named by an entity, summary or session
 * identifier, or one user) and sends an event name from StringTable with optional arguments. The
 * send tasks are never awaited, so callers may return before delivery finishes. A null hub context
 * turns every call into a no-op, because the null-conditional chain stops before sending.
 */
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Hubs;
using System.Reflection;
using SharedWebAPI.Services;
using System;
using Identifiers;
using Targets;
using Text;

namespace SelfHostedWebAPI.Services
{
    [Obfuscation(ApplyToMembers = true)]
    public partial class SelfHostedEventBroadcastingService
    {
        private IHubContext<SharedSignalRHub> _hubContext;

        public SelfHostedEventBroadcastingService(IHubContext<SharedSignalRHub> hubContext)
        {
            _hubContext = hubContext;
        }

        public void CloudConnectAccountUpdated()
        {
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString32());
        }

        public void SummaryListChanged()
        {
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString33());
        }

        public void SettingsChanged()
        {
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString34());
        }

        public void TrialUpdated()
        {
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString35());
        }

        public void Coll_TraceHopEvent(EntityId id, DateTime traceDateTime)
        {
            // The group name is the id's string form, but the payload carries id.GetValue().
            // ToLocalTime shifts a Utc or Unspecified time into the server's zone and leaves a
            // Local one unchanged.
            _hubContext
                ?.Clients
                .Group(id.ToIdString())
                .SendAsync(StringTable.GetString36(), id.GetValue(), traceDateTime.ToLocalTime())
                .Finally((ex) => { });
        }

        public void CommentChanged(EntityId id, DateTime commentDateTime, string changeType)
        {
            // The prefix keeps comment subscribers in a group apart from the bare id group used by
            // the trace and route events. Each step is null-conditional, so any null link skips
            // the send.
            _hubContext
                ?.Clients
                ?.Group(SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + id.ToIdString())
                ?.SendAsync(StringTable.GetString37(), id.ToIdString(), commentDateTime.ToLocalTime(), changeType)
                ?.Finally((ex) => { });
        }

        public void SignalRouteChanged(EntityId id)
        {
            _hubContext
                ?.Clients
                .Group(id.ToIdString())
                .SendAsync(StringTable.GetString38(), id.ToIdString());
        }

        public void Summary_TraceHopEvent(string webSummaryId, string sessionId, DateTime traceDateTime)
        {
            _hubContext
                ?.Clients
                .Group(webSummaryId)
                .SendAsync(StringTable.GetString39(), webSummaryId, sessionId, traceDateTime.ToLocalTime());
        }

        public void SummaryChanged(string webSummaryId)
        {
            // Goes to all clients, unlike the summary trace event, which only reaches that
            // summary's group.
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString40(), webSummaryId);
        }

        public void SessionClosed(string webSessionId)
        {
            // The session id is both the group and the payload, so a client in several groups can
            // tell which session closed.
            _hubContext
                ?.Clients
                .Group(webSessionId)
                .SendAsync(StringTable.GetString41(), webSessionId);
        }

        public void UserUpdated(string userName)
        {
            // Reaches only the connections SignalR maps to this user identifier.
            _hubContext
                ?.Clients
                .Users(userName)
                .SendAsync(StringTable.GetString42());
        }

        public void LiveShareUpdated(string liveShareLinkId)
        {
            _hubContext
                ?.Clients
                .All
                .SendAsync(StringTable.GetString43(), liveShareLinkId);
        }
    }
}
