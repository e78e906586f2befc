/*
 * Applies server settings, lists cloud-connect sessions, links a cloud agent from a hub config,
 * finds unused snapshot sessions and talks to sentinels through the hub service's Magneto client.
 * Settings come through GetSettingsManager and are pushed to every entry in collectorSessions,
 * then to event subscribers and hub clients. The Magneto-client methods read the client from
 * hubService on each call and, when it is absent, return an empty array or null or throw,
 * depending on the method. Sentinel lists fetched from the cluster are sorted and written back
 * into the MagHub client settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Collector
{
    public partial class PingServerService : Remoting.RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        #region Settings
        /// <summary>
        /// The order matters: the server-wide configuration ID and trace interval are set first.
        /// Then every collector re-applies its own configuration, and each is forced to local
        /// persistence unless new sessions start in ad hoc mode. Only after that are
        /// SettingsChanged subscribers, hub clients and flex migration told.
        /// </summary>
        private async Task ApplySettingsAsync()
        {
            var configuration = GetSettingsManager().GetServerConfiguration(null);
            SetServerConfigurationId(configuration.ID);
            SetTraceInterval(configuration.Engine.TraceInterval);

            var startAdHoc = GetSettingsManager().GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode;
            foreach (var collector in collectorSessions)
            {
                // Each collector re-applies the configuration ID it already holds, so it picks up
                // changed content under the same ID.
                await collector.Value.SetConfigurationAsync(collector.Value.ConfigurationId());
                if (!startAdHoc)
                    await collector.Value.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally);
            }

            // Invoke settings changed event in core
            if (this.SettingsChanged != null)
                await this.SettingsChanged(new Seldevel.Model.SettingsChangedEventArgs());

            this.hubService?.UpdateMagHubClients(true);

            var flexMigrationNeeded = GetSettingsManager().GetServerSettings().FlexMigrationEnabled;
            // The flag is passed whether true or false, so StartFlexMigration decides what a
            // disabled setting means.
            this.StartFlexMigration(flexMigrationNeeded);
        }
        #endregion

        #region CloudConnect
        public async Task<ICloudConnectSessionInfo[]> GetCloudConnectSessionInfosAsync()
        {
            // Only Magneto-mode collectors count as cloud connects. Each session is requested in
            // turn, using the End of the stored reference time range for that collector's host.
            var cloudConnectCollector = this.collectorSessions.Values.Where(x => x.Mode == CollectorMode.Magneto);
            var cloudConnects = new List<ICloudConnectSessionInfo>();
            foreach (var cloudConnectCollect in cloudConnectCollector)
            {
                var dateTimeRef = await sessionStore.GetReferenceDateTime(cloudConnectCollect.HostName());
                var cloudConnect = await cloudConnectCollect.RequestCloudSessionAsync(dateTimeRef.End);
                cloudConnects.Add(cloudConnect);
            }
            return cloudConnects.ToArray();
        }
        #endregion

        #region Cloud
        public async Task UpdateAgentFromConfig(CloudConnectAgentConfig agentConfig)
        {
            // A link ID equal to the saved one means this agent is already configured, so nothing
            // is contacted, saved or raised.
            if (agentConfig.ConfigLinkID == GetSettingsManager().GetServerSettings().CloudServerSettings.AgentLinkID)
                return;

            try
            {
                var response = await this.hubService.GetAutoSentinelLinkFromConfig(agentConfig);
                // An empty link is treated as invalid. This plain Exception is not caught below,
                // so it propagates and the settings are left unsaved.
                if (string.IsNullOrEmpty(response))
                    throw new Exception("Looks like you input an invalid config url");
                await this.UseMagHubConfigUrlAsync(response, true);
            }
            catch (global::Events2.ServiceException exService)
            {
                // Only service errors are handled here and execution then continues, so the agent
                // name and link ID are still saved and the event still raised.
                HandleReachabilityException(exService);
            }

            var settings = GetSettingsManager().GetServerSettings();
            var serverCloudConfig = settings.CloudServerSettings;
            serverCloudConfig.AgentName = agentConfig.AgentName;
            serverCloudConfig.AgentLinkID = agentConfig.ConfigLinkID;
            GetSettingsManager().SaveServerSettings(settings);

            // Raised only after the new agent settings have been saved.
            AgentEnablementChanged?.Invoke(new AgentEnablementChangedArgs { Enabled = true });
        }
        #endregion

        #region Persistence
        public async Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            if (this.hubService?.MagnetoClient == null)
                return new ISessionSnapshot[0];

            string magnetoUniqueID = this.hubService?.MagnetoClient?.MagnetoUniqueID;
            if (magnetoUniqueID == null)
                return new ISessionSnapshot[0];

            // Loads every snapshot stored under this Magneto ID and keeps those that
            // IsSnapshotUnused accepts.
            return (await sessionStore.LoadAllSnapshotSessions(magnetoUniqueID))
                .Where(IsSnapshotUnused).ToArray();
        }
        #endregion

        #region MagHub Client Support
        public async Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            var m = this.hubService?.MagnetoClient;
            // Null here means there is no client, which callers can tell apart from an empty
            // sentinel list.
            if (m == null)
                return null;

            var sentinelInfos = await m.GetClusterSentinels();

            // Convert from Cloud-side object type to local type
            var info = sentinelInfos?.Select(x => new ClientSentinelInfo { Platform = x.Platform, UniqueID = x.UniqueID }).ToList();
            if (info == null)
                return info;

            // Sorting by UniqueID gives the saved list a stable order between calls.
            info = info.OrderBy(x => x.UniqueID).ToList();

            // Save updated list of sentinels in the background
            await global::A.BackgroundTasks.ContinueWithHandleError(Task.Run(() =>
            {
                var settings = GetSettingsManager().GetMagHubClientSettings();
                // Locking the settings object stops calls that get the same instance from
                // interleaving the clear, refill and save. Errors from this work go to
                // exceptionCallback, if one is set.
                lock (settings)
                {
                    settings.SentinelInfos.Clear();
                    settings.SentinelInfos.AddRange(info);
                    GetSettingsManager().SaveMagHubClientSettings(settings);
                }
            }), ex => exceptionCallback?.Invoke(ex));
            return info;
        }

        public async Task<int> GetSentinelCount()
        {
            var sentinels = await GetSentinels();
            // A null result, from a missing client or a null cluster reply, counts as zero
            // sentinels.
            return sentinels?.Count() ?? 0;
        }

        public async Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useProtocolArp, bool useProtocolSsdp, bool useProtocolSubnetPing, bool useProtocolZeroconf)
        {
            var m = this.hubService?.MagnetoClient;
            if (m == null)
                throw new Exception(App.Strings.StringTable.MagnetoClientMissing());

            var message = new LndRequestMessage()
            {
                SentinelID = sentinelID,
                MagnetoUniqueID = m.MagnetoUniqueID,
                RequestGuid = requestGuid,
                UseProtocolArp = useProtocolArp,
                UseProtocolSsdp = useProtocolSsdp,
                UseProtocolSubnetPing = useProtocolSubnetPing,
                UseProtocolZeroconf = useProtocolZeroconf
            };
            // The reply must be an LndRequestAcceptedMessage carrying this request's RequestGuid,
            // awaited under a 10-second token.
            var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
            await m.SendMessageWithExpectedResponse<LndRequestAcceptedMessage>(cancelToken, message, replyPredicate: r => r.RequestGuid == message.RequestGuid);
            // True is returned only once the awaited exchange has completed.
            return true;
        }

        public async Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            var m = this.hubService?.MagnetoClient;
            if (m == null)
                throw new Exception(App.Strings.StringTable.MagnetoClientMissing());

            var message = new LndStopMessage()
            {
                SentinelID = sentinelID,
                MagnetoUniqueID = m.MagnetoUniqueID,
                RequestGuid = requestGuid
            };
            // Unlike the start request, stop only hands the message to the outbox and waits for no
            // reply. The result is the outbox's SendAsync bool.
            return await m.MagnetoMessageOutboxQueue.SendAsync(message);
        }
        #endregion
    }
}
