/*
 * The parts of the hub service its other files call but do not hold: activating and starting the
 * Magneto client and handling the session data it receives, batching that data's announcements,
 * following the sync states and session closes the hub sends a sentinel, sending a sentinel's
 * session data, the hub's restart request, the support ticket request, and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using A;
using Collector;
using MagHubClient;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Helpers;
using MagHubShared.Messaging.Messages;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.HubMessages.SessionData;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.SessionSyncState;

namespace Seldevel.Controller
{
    public partial class MagHubService
    {
        /// <summary>How long announcements of received data wait for more data (one announcement per burst).</summary>
        public TimeSpan BatchPostDelay { get; set; } = TimeSpan.FromMilliseconds(250);

        int batchHandlingDepth;
        bool disposed;

        private Func<CollectorService, CollectorBatch, Task> collectorBatchReceivedAsync;

        /// <summary>
        /// Data for a Magneto collector arrived from the hub and was added to it (raised once per
        /// burst, per collector).
        /// </summary>
        public event Func<CollectorService, CollectorBatch, Task> CollectorBatchReceivedAsync
        {
            add { AddEventHandler(ref collectorBatchReceivedAsync, value); }
            remove { RemoveEventHandler(ref collectorBatchReceivedAsync, value); }
        }

        #region Magneto

        /// <summary>
        /// Creates (if needed) and starts the Magneto client for a config link, with the handling
        /// of the session data it receives.
        /// </summary>
        public async Task StartMagnetoClientAsync(MagHubConfigUrl magHubConfigUrl, int? maghubMessageServicerThreadCount = null)
        {
            await SetupMagnetoClient(false, magHubConfigUrl, maghubMessageServicerThreadCount);
            AttachMagnetoContentsHandler();
            _magnetoClient.StartConnectionMaintainer();
        }

        private void AttachMagnetoContentsHandler()
        {
            if (_magnetoClient != null)
                _magnetoClient.MessageContentsHandler = HandleMagnetoMessageContents;
        }

        /// <summary>
        /// Applies a session batch the hub forwarded to the collector that shows that hub session.
        /// </summary>
        private void HandleMagnetoMessageContents(MagHubMessage message)
        {
            if (message is not SessionBatchMessage sessionBatch)
                throw new ArgumentException("Unhandled MagHubMessage " + message.GetType().Name);
            var collector = collectorByHubSessionIdGetter?.Invoke(sessionBatch.HubSessionID);
            if (collector == null)
            {
                if (_sessionRecoveryDelegateAsync == null)
                    throw new Exception($"No collector for hub session {sessionBatch.HubSessionID}");
                return;
            }
            if (sessionBatch.Batch == null)
                return;
            try
            {
                MagnetoMessageDataHandlerAsync(collector, sessionBatch.Batch, true).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Report a session's failure once; it would repeat with every batch.
                string key = sessionBatch.HubSessionID.ToString();
                lock (SessionThrewException)
                {
                    if (!SessionThrewException.Add(key))
                        return;
                }
                throw;
            }
        }

        /// <summary>
        /// Configures this machine's Magneto with the activation token the hub gave: the client
        /// is renamed after the machine, keeps the hub servers it used, and reconnects. The new
        /// link goes to UseMagHubConfigUrlRequest to be kept.
        /// </summary>
        private bool ActivateMagnetoClient(string activationToken, string licenseKey, string machineID, MagHubConfigMode clientMode)
        {
            if (string.IsNullOrWhiteSpace(activationToken) || string.IsNullOrWhiteSpace(machineID) || _magnetoClient == null)
                return false;

            string link = _magnetoClient.MagHubConfigUrl.WithCredentials(clientMode, IDs.GetMagnetoNameFromMachineID(machineID), activationToken);
            if (!MagHubConfigUrl.TryParse(link, out var config))
                return false;

            var previous = _magnetoClient;
            _magnetoClient = null;
            previous.ContextException -= HandleContextException;
            previous.AsyncMessageReceivedHandler -= MagHubMessageHandlerAsync;
            previous.Close();

            SetupMagnetoClient(false, config).GetAwaiter().GetResult();
            AttachMagnetoContentsHandler();
            _magnetoClient.StartConnectionMaintainer();

            magnetoClientChanged?.Invoke();
            newMagnetoConfigured?.Invoke();
            if (requestAsync != null)
                BackgroundTasks.A(requestAsync(link), contextException);
            return true;
        }

        #endregion

        #region Batching of received data

        private void beginBatchHandling()
        {
            Interlocked.Increment(ref batchHandlingDepth);
        }

        /// <summary>
        /// Ends the handling of one top-level message; when nothing else is being handled, the
        /// collected batches are announced after BatchPostDelay unless more data comes first.
        /// </summary>
        private Task endBatchHandlingAsync(long itemsProcessed)
        {
            if (Interlocked.Decrement(ref batchHandlingDepth) > 0 || itemsProcessed == 0 || collectorBatchData.IsEmpty)
                return Task.CompletedTask;

            var cancel = new CancellationTokenSource();
            var previous = Interlocked.Exchange(ref debounceCancel, cancel);
            previous?.Cancel();
            _ = Task.Delay(BatchPostDelay, cancel.Token).ContinueWith(syncCallback, TaskScheduler.Default).Unwrap();
            return Task.CompletedTask;
        }

        private CollectorBatch getBatchForCollector(CollectorService cltr)
        {
            return collectorBatchData.GetOrAdd(cltr.GetSessionKey(), _ => new CollectorBatch(cltr));
        }

        private async Task postBatchAsync()
        {
            var batches = new List<CollectorBatch>();
            foreach (var key in collectorBatchData.Keys.ToArray())
            {
                if (collectorBatchData.TryRemove(key, out var batch))
                    batches.Add(batch);
            }
            Interlocked.Exchange(ref LastBatchNotifyDone, DateTime.UtcNow.Ticks);

            var handler = collectorBatchReceivedAsync;
            if (handler == null)
                return;
            foreach (var batch in batches)
            {
                foreach (Func<CollectorService, CollectorBatch, Task> each in handler.GetInvocationList())
                {
                    try
                    {
                        await each(batch.Collector, batch);
                    }
                    catch (Exception ex)
                    {
                        HandleContextException(ex);
                    }
                }
            }
        }

        #endregion

        #region Sentinel

        /// <summary>
        /// The hub sent the sync states of this sentinel's sessions: known collectors check them,
        /// unknown sessions get a collector (tried again next time when that fails), and the
        /// owner applies the trace settings they carry.
        /// </summary>
        private async Task SentinelClient_SyncStatesUpdatedAsync(SentinelSessionSyncState[] syncStates)
        {
            foreach (var state in syncStates)
            {
                if (string.IsNullOrEmpty(state.SessionUniqueID))
                    continue;
                try
                {
                    if (_sentinelCollectors.TryGetValue(state.SessionUniqueID, out var known))
                    {
                        known.SyncState = state;
                        known.SendNewData = true;
                        await known.Collector.VerifySyncStateAsync(state);
                        continue;
                    }
                    if (_initializeSentinelCollectorDelegate == null)
                        continue;

                    var collector = await _initializeSentinelCollectorDelegate(state.SessionUniqueID, state);
                    if (collector != null)
                    {
                        _sentinelCollectors[state.SessionUniqueID] = new SentinelCollectorDataAndSubscriptions(collector, state);
                        lock (sessionsPendingRebuild)
                            sessionsPendingRebuild.Remove(state.SessionID);
                    }
                    else
                    {
                        MarkPending(state, null);
                    }
                }
                catch (Exception ex)
                {
                    MarkPending(state, ex);
                    HandleContextException(ex);
                }
            }

            var updated = sentinelSessionSyncStatesUpdatedAsync;
            if (updated != null)
                await updated(syncStates);
        }

        private void MarkPending(SentinelSessionSyncState state, Exception error)
        {
            lock (sessionsPendingRebuild)
            {
                if (!sessionsPendingRebuild.TryGetValue(state.SessionID, out var pending))
                    sessionsPendingRebuild[state.SessionID] = pending = new PendingSession();
                pending.SyncState = state;
                pending.Attempts++;
                pending.LastAttempt = DateTime.UtcNow;
                pending.LastError = error;
            }
        }

        /// <summary>
        /// The hub closed one of this sentinel's sessions (its CloseMessage carries the session's
        /// unique ID in UTF-8): its collector is closed and forgotten.
        /// </summary>
        private async Task OnSentinelSessionClosedAsync(CloseMessage message)
        {
            if (message?.SessionID == null)
                return;
            string sessionUniqueID = System.Text.Encoding.UTF8.GetString(message.SessionID);
            if (_sentinelCollectors.TryRemove(sessionUniqueID, out var entry))
            {
                entry.SendNewData = false;
                await entry.Collector.CloseAsync(false);
            }
        }

        /// <summary>
        /// Queues a record of a session this sentinel runs for the hub (see MessageDataExtensions);
        /// SendSentinelSessionDataAsync sends it.
        /// </summary>
        public bool QueueSentinelSessionData(string sessionUniqueID, object messageData)
        {
            if (!_sentinelCollectors.TryGetValue(sessionUniqueID, out var entry) || !entry.SendNewData)
                return false;
            entry.Batcher.Add(messageData);
            return true;
        }

        /// <summary>
        /// Sends each session's queued records as one batch; returns the number of batches sent.
        /// </summary>
        public async Task<int> SendSentinelSessionDataAsync()
        {
            var client = _sentinelClient;
            if (client == null)
                return 0;
            int sent = 0;
            foreach (var entry in _sentinelCollectors.Values)
            {
                if (!entry.SendNewData)
                    continue;
                var batch = entry.Batcher.TakeBatch();
                if (batch == null)
                    continue;
                entry.SendingLogPosition++;
                if (await client.SendRequestAsync(batch))
                    sent++;
            }
            return sent;
        }

        /// <summary>
        /// The hub asks the agent to restart: the RestartAgentHandler handlers do it; without any,
        /// the hub connections are dropped and made again.
        /// </summary>
        private async Task HandleRestartAgentProcessRequest(RestartAgentProcessRequest request)
        {
            LogHandler.LogProgramMessage("Restart requested by the hub: " + request?.Reason);
            var restart = reconnectAsync;
            if (restart != null)
            {
                foreach (Func<Task> each in restart.GetInvocationList())
                    await each();
                return;
            }
            _sentinelClient?.DropConnection();
            _magnetoClient?.DropConnection();
        }

        #endregion

        /// <summary>
        /// Asks the hub, as this Magneto, to have the sentinel send its logs for a support ticket.
        /// </summary>
        public bool SendSentinelSupportTicketMessage(long ticketId)
        {
            var client = _magnetoClient;
            if (client == null)
                return false;
            return client.MagnetoMessageOutboxQueue.Post(new SentinelSupportTicketMessage { TicketID = ticketId });
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            debounceCancel?.Cancel();
            _magnetoClient?.Close();
            _sentinelClient?.Close();
        }
    }
}
