using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Identifiers;
using Targets;
using Seldevel.Controller;
using Seldevel.Model;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Connects the ping server's events to the web clients: each open collector's completed
    /// traces and comment changes, collectors closing, and the summary list changing are handed
    /// to the event broadcaster.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class PingServerEventSubscriber : IDisposable
    {
        private readonly IPingServer _pingServer;
        private readonly SelfHostedEventBroadcastingService _broadcaster;
        private readonly ConcurrentDictionary<string, ICollector> _watched = new ConcurrentDictionary<string, ICollector>();

        public PingServerEventSubscriber(IPingServer pingServer, SelfHostedEventBroadcastingService broadcaster)
        {
            _pingServer = pingServer;
            _broadcaster = broadcaster;
        }

        public async Task StartAsync()
        {
            _pingServer.CollectionStatusEventAsync += OnCollectionStatus;
            _pingServer.SummaryListUpdated += OnSummaryListUpdated;
            foreach (ICollectorSessionData data in _pingServer.GetCollectorSessionData() ?? new ICollectorSessionData[0])
                Watch(await _pingServer.GetCollectorByIDAsync(data.CollectorID));
        }

        private void Watch(ICollector collector)
        {
            if (collector == null || !_watched.TryAdd(collector.CollectorID, collector))
                return;
            collector.TraceCompleteEventAsync += args => OnTraceComplete(collector, args);
            collector.CommentsChangedAsync += args => OnCommentsChanged(collector, args);
        }

        private async Task OnCollectionStatus(ICollectorStatusEventArgs args)
        {
            if (args == null)
                return;
            if (args.Action == CollectorAction.Closed)
            {
                if (_watched.TryRemove(args.CollectorID, out ICollector closed))
                    _broadcaster.SessionClosed(closed.SessionID);
                return;
            }
            Watch(await _pingServer.GetCollectorByIDAsync(args.CollectorID));
        }

        private async Task OnTraceComplete(ICollector collector, ITraceEventArgs args)
        {
            DateTime when = args?.TraceDate ?? DateTime.UtcNow;
            _broadcaster.Coll_TraceHopEvent(new EntityId(collector.SessionID, null), when);

            string[] summaryIDs = await _pingServer.GetSummaryIdsForCollector(collector.CollectorID, collector.GetTargetHost()?.HostID ?? 0);
            foreach (string summaryID in summaryIDs ?? new string[0])
                _broadcaster.Summary_TraceHopEvent(new ParsedSummaryId(summaryID, SummaryFormat.Summary).Format(), collector.SessionID, when);
        }

        private Task OnCommentsChanged(ICollector collector, ICommentChangeArgs args)
        {
            _broadcaster.CommentChanged(new EntityId(collector.SessionID, null), args?.Comment?.Date ?? DateTime.UtcNow, args?.Action.ToString());
            return Task.CompletedTask;
        }

        private void OnSummaryListUpdated()
        {
            _broadcaster.SummaryListChanged();
        }

        public void Dispose()
        {
            _pingServer.CollectionStatusEventAsync -= OnCollectionStatus;
            _pingServer.SummaryListUpdated -= OnSummaryListUpdated;
            _watched.Clear();
        }
    }
}
