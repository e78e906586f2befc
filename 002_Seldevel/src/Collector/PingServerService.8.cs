/*
 * Handles hub-driven session lifecycle events: closing a collector whose session the hub deleted,
 * reacting to a sentinel being deleted or losing its connection, reconciling local collectors with
 * sync states from the hub, and removing stored sessions tied to a sentinel. Two collector maps
 * shared with the rest of the class, collectorSessions and legacySessions, are searched depending
 * on whether sentinel mode is enabled. Sentinel cleanup first clears the sentinel fields in the
 * cloud server settings and saves them, then deletes each stored session whose HubSentinelID
 * matches. Connection changes go to sentinelConnectionChanged and errors to errorCallback.
 */
using Seldevel.Controller;
using Seldevel.Persistence;
using MagHubShared;
using System.Collections.Concurrent;
using Remoting;
using MagHubShared.Consts;
using MagHubShared.SessionSyncState;
using MagHubShared.Messaging.Messages.HubMessages;
using Seldevel.Settings;
using System.Threading.Tasks;
using System.Collections.Generic;
using Utils;
using System;
using MagHubClient;
using System.Linq;
using MagHubShared.Messaging.Messages.HubMessages.SessionData;
using Newtonsoft.Json;
using MagHubShared.Messaging.Messages.HubMessages.SessionData.FromServer;

namespace Collector
{
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        /// <summary>
        /// Looks up the collector whose SessionDbId equals the deleted session's ID and closes it
        /// with false; if no collector matches, nothing happens.
        /// </summary>
        private async Task CloseDeletedSessionAsync(SessionDeletedMessage deletedMessage)
        {
            ConcurrentDictionary<string, CollectorService> concurrentDictionary = this.collectorSessions;
            // With sentinel mode on, the search moves from collectorSessions to legacySessions.
            if (await this.IsSentinelEnabledAsync())
            {
                concurrentDictionary = this.legacySessions;
            }
            if (concurrentDictionary.Any())
            {
                // The ?. operator lets null entries be passed over instead of throwing; if several
                // collectors share the ID, only the first found is closed.
                CollectorService collector = concurrentDictionary.Values.FirstOrDefault((CollectorService candidate) => candidate?.SessionDbId() == deletedMessage.SessionID);
                if (collector != null)
                {
                    await collector.CloseAsync(false);
                }
            }
        }

        /// <summary>
        /// Because the handler is async void, its caller cannot await it, so the empty catch keeps
        /// any failure from escaping the handler.
        /// </summary>
        private async void OnSentinelDeleted(SentinelDeletedMessage message)
        {
            try
            {
                await this.DeleteSentinelSessionsAsync(message.SentinelID);
            }
            catch (Exception)
            {
            }
        }

        private async void OnSentinelConnectionLost(StreamConnectionResult connectionResult, SentinelClient client)
        {
            try
            {
                // On WrongHub, a new agent config link is fetched using the stored protocol URL
                // and applied through UseMagHubConfigUrlAsync with true.
                if (connectionResult == StreamConnectionResult.WrongHub)
                {
                    ServerSettings serverSettings = GetController().GetServerSettings();
                    string configUrl = await this.hubService.GetNewAgentConfigLink(serverSettings.CloudServerSettings.SentinelConfigProtocolUrl);
                    await this.UseMagHubConfigUrlAsync(configUrl, true);
                }
                if (connectionResult == StreamConnectionResult.ReadFailure)
                {
                    // Errors from Close are ignored so that the restart below still runs.
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                    }
                    await this.RestartSentinelClientAsync(client.SentinelUniqueID);
                }
                // Raised for every connection result, not only the two handled above, unless an
                // earlier step throws; in that case only errorCallback is called.
                this.sentinelConnectionChanged?.Invoke(new SentinelConnectionChangedArgs
                {
                    Connected = false
                });
            }
            catch (Exception ex)
            {
                this.errorCallback?.Invoke(ex);
            }
        }

        /// <summary>
        /// Closes every legacy collector whose Label differs from this client's SentinelUniqueID,
        /// keeping only this sentinel's collector, then reports Connected = true.
        /// </summary>
        private async Task ReconnectSentinelSessionsAsync(SentinelClient client)
        {
            // ToArray fixes the list of collectors to close before the loop starts, so the loop
            // does not walk the live dictionary values.
            CollectorService[] otherCollectors = this.legacySessions.Values.Where((CollectorService collector) => collector.Label() != client.SentinelUniqueID).ToArray();
            foreach (CollectorService collector in otherCollectors)
            {
                await this.CloseCollectorAsync(collector, false);
            }
            this.sentinelConnectionChanged?.Invoke(new SentinelConnectionChangedArgs
            {
                Connected = true
            });
        }

        /// <summary>
        /// Each legacy collector is matched to a sync state by SessionID; collectors with no
        /// matching state are left untouched.
        /// </summary>
        private async Task ApplySessionSyncStatesAsync(SentinelSessionSyncState[] sessionSyncStates)
        {
            foreach (CollectorService collector in this.legacySessions.Values)
            {
                CollectorService session = collector;
                SentinelSessionSyncState sentinelSessionSyncState = ((IEnumerable<SentinelSessionSyncState>)sessionSyncStates).FirstOrDefault((SentinelSessionSyncState syncState) => syncState.SessionID == session.SessionDbId());
                if (sentinelSessionSyncState != null)
                {
                    // A zero interval is skipped; for example, 1500 becomes a 1.5 second TimeSpan.
                    if (sentinelSessionSyncState.TraceInterval != 0L)
                    {
                        await session.SetTraceIntervalAsync(TimeSpan.FromMilliseconds(sentinelSessionSyncState.TraceInterval));
                    }
                    // The configuration is applied only when a non-empty ID is given and it
                    // differs from the current one; the store is updated with the JSON and packet
                    // type before the collector is switched to that ID.
                    if (!string.IsNullOrEmpty(sentinelSessionSyncState.ConfigurationID) && session.ConfigurationId() != sentinelSessionSyncState.ConfigurationID)
                    {
                        GetConfigurationStore().UpdateSentinelConfiguration(sentinelSessionSyncState.ConfigurationID, sentinelSessionSyncState.ConfigurationJSON, sentinelSessionSyncState.GenericPacketType);
                        await session.SetConfigurationAsync(sentinelSessionSyncState.ConfigurationID);
                    }
                    // Only two changes are acted on: Active resumes a Paused collector and Paused
                    // pauses a Running one. Any other combination leaves the status as it is.
                    if (sentinelSessionSyncState.TraceStatus == TraceStatusEnum.Active && session.Status() == CollectorStatus.Paused)
                    {
                        await session.StartAsync();
                    }
                    else if (sentinelSessionSyncState.TraceStatus == TraceStatusEnum.Paused && session.Status() == CollectorStatus.Running)
                    {
                        await session.PauseAsync();
                    }
                }
            }
        }

        /// <summary>
        /// The numeric hub ID is compared as a string against each snapshot's HubSentinelID.
        /// </summary>
        private async Task DeleteSentinelSessionsAsync(long hubSentinelId)
        {
            ServerSettings serverSettings = GetController().GetServerSettings();
            Seldevel.Settings.Server.CloudServerSettings cloudSettings = serverSettings.CloudServerSettings;
            // Settings are changed and saved only while the sentinel flag is set, so repeated
            // deletions don't rewrite them.
            if (cloudSettings.IsSentinelClient)
            {
                cloudSettings.IsSentinelClient = false;
                cloudSettings.SentinelConfigProtocolUrl = string.Empty;
                cloudSettings.AgentName = string.Empty;
                GetController().SaveServerSettings(serverSettings);
            }
            ISessionSnapshot[] array = await this.GetAllStoredSessionsAsync();
            List<ISessionSnapshot> list = (from snapshot in array
                                           where snapshot.HubSentinelID == hubSentinelId.ToString()
                                           select snapshot).ToList();
            foreach (ISessionSnapshot snapshot in list)
            {
                await this.DeleteSessionAsync(snapshot.SessionID);
            }
        }

        /// <summary>
        /// Works like DeleteSentinelStoredSessionsAsync's numeric counterpart, but matches the
        /// given string directly, also clears AgentLinkID and keeps the old URL.
        /// </summary>
        public async Task DeleteSentinelStoredSessionsAsync(string sentinelUniqueId)
        {
            ServerSettings serverSettings = GetController().GetServerSettings();
            Seldevel.Settings.Server.CloudServerSettings cloudSettings = serverSettings.CloudServerSettings;
            if (cloudSettings.IsSentinelClient)
            {
                cloudSettings.IsSentinelClient = false;
                // The URL has to be copied into DeletedSentinelConfigProtocolUrl before the next
                // line clears it.
                cloudSettings.DeletedSentinelConfigProtocolUrl = cloudSettings.SentinelConfigProtocolUrl.ToString();
                cloudSettings.SentinelConfigProtocolUrl = string.Empty;
                cloudSettings.AgentName = string.Empty;
                cloudSettings.AgentLinkID = string.Empty;
                GetController().SaveServerSettings(serverSettings);
            }
            ISessionSnapshot[] array = await this.GetAllStoredSessionsAsync();
            List<ISessionSnapshot> list = (from snapshot in array
                                           where snapshot.HubSentinelID == sentinelUniqueId
                                           select snapshot).ToList();
            foreach (ISessionSnapshot snapshot in list)
            {
                await this.DeleteSessionAsync(snapshot.SessionID);
            }
        }
    }
}
