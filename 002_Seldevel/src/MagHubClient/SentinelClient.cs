using System;
using System.Net.Http;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages.HubMessages.SessionData.FromServer;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.SessionSyncState;

namespace MagHubClient
{
    /// <summary>
    /// The hub client of a sentinel (an agent that runs sessions for the cloud): reports itself
    /// and its sessions' data to the hub and follows what the hub sends. Sync states go to
    /// SyncStatesUpdatedAsync; every other message goes to MessageReceivedAsync, and a session
    /// close (a CloseMessage its owner leaves unhandled) to SentinelSessionClosedAsync.
    /// </summary>
    public class SentinelClient : ClientBase
    {
        readonly int platform;

        public SentinelClient(MagHubConfigUrl magHubConfigUrl, string machineID, string version, int platform, Func<IClientInfo> clientInfoGetter, HttpClient httpClient, TimeSpan? requestTimeout)
            : base(magHubConfigUrl, machineID, version, clientInfoGetter, httpClient, requestTimeout)
        {
            this.platform = platform;
        }

        public string SentinelUniqueID => MagHubConfigUrl.UniqueID;

        public int Platform => platform;

        public event Func<SentinelSessionSyncState[], Task> SyncStatesUpdatedAsync;

        /// <summary>Returns false when the message was not handled.</summary>
        public event Func<object, Task<bool>> MessageReceivedAsync;

        public event Func<CloseMessage, Task> SentinelSessionClosedAsync;

        protected override Uri CreateStreamUri(Uri server)
        {
            return ApiUriBuilder.CreateSentinelStreamUri(server, MagHubConfigUrl.UniqueID, MagHubConfigUrl.Key, machineID, version, platform);
        }

        protected override Uri CreateApiUri(Uri server, string apiAction)
        {
            return ApiUriBuilder.CreateSentinelApiUri(server, MagHubConfigUrl.UniqueID, MagHubConfigUrl.Key, machineID, apiAction);
        }

        protected override async Task HandleMessageAsync(object message)
        {
            if (message is SessionSyncStatesMessage syncStates)
            {
                var handler = SyncStatesUpdatedAsync;
                if (handler != null)
                    await handler(syncStates.States ?? new SentinelSessionSyncState[0]);
                return;
            }

            bool handled = false;
            var received = MessageReceivedAsync;
            if (received != null)
                handled = await received(message);

            if (!handled && message is CloseMessage close)
            {
                var closed = SentinelSessionClosedAsync;
                if (closed != null)
                    await closed(close);
            }
        }
    }
}
