using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.HubMessages.SessionData;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace MagHubClient
{
    /// <summary>
    /// The hub client of a Magneto (the side that views and controls sessions run by sentinels):
    /// manages its sentinels through the hub, sends them commands through its outbox, and receives
    /// their session data. Messages are handled by a number of servicers; all messages of one
    /// session go to the same servicer, so a session's data is applied in order.
    /// </summary>
    public class MagnetoClient : ClientBase
    {
        readonly Platform platform;
        readonly ActionBlock<object>[] servicers;

        public MagnetoClient(MagHubConfigUrl magHubConfigUrl, string machineID, string version, Platform platform, Func<IClientInfo> clientInfoGetter, HttpClient httpClient, TimeSpan? requestTimeout, int? messageServicerThreadCount = null)
            : base(magHubConfigUrl, machineID, version, clientInfoGetter, httpClient, requestTimeout)
        {
            this.platform = platform;
            int count = Math.Max(1, messageServicerThreadCount ?? 1);
            servicers = Enumerable.Range(0, count)
                .Select(_ => new ActionBlock<object>(ServiceMessageAsync))
                .ToArray();
        }

        public string MagnetoUniqueID => MagHubConfigUrl.UniqueID;

        public Platform Platform => platform;

        /// <summary>Commands for sentinels (start, pause, close, LND...), sent when connected.</summary>
        public ITargetBlock<object> MagnetoMessageOutboxQueue => OutboxQueue;

        /// <summary>Handles the contents of each MagHubMessage received (set by the owner).</summary>
        public Action<MagHubMessage> MessageContentsHandler { get; set; }

        public event Func<object, MagHubMessageHandlerEventArgs, Task> AsyncMessageReceivedHandler;

        protected override Uri CreateStreamUri(Uri server)
        {
            return ApiUriBuilder.CreateMagnetoStreamUri(server, MagHubConfigUrl.UniqueID, MagHubConfigUrl.Key, machineID, version);
        }

        protected override Uri CreateApiUri(Uri server, string apiAction)
        {
            return ApiUriBuilder.CreateMagnetoApiUri(server, MagHubConfigUrl.UniqueID, MagHubConfigUrl.Key, machineID, apiAction);
        }

        protected override Task HandleMessageAsync(object message)
        {
            long key = message is SessionBatchMessage batch ? batch.HubSessionID : 0;
            var servicer = servicers[(int)((ulong)key % (ulong)servicers.Length)];
            return servicer.SendAsync(message);
        }

        async Task ServiceMessageAsync(object message)
        {
            try
            {
                if (message is MagHubMessage magHubMessage && magHubMessage.ContentsHandler == null)
                    magHubMessage.ContentsHandler = MessageContentsHandler;
                var handler = AsyncMessageReceivedHandler;
                if (handler == null)
                    return;
                var args = new MagHubMessageHandlerEventArgs(message);
                foreach (Func<object, MagHubMessageHandlerEventArgs, Task> each in handler.GetInvocationList())
                    await each(this, args);
            }
            catch (Exception ex)
            {
                RaiseContextException(ex);
            }
        }

        async Task<SentinelManagementResponseMessage> ManageAsync(SentinelManagementRequestMessage request)
        {
            request.RequestGuid ??= Guid.NewGuid().ToString("N");
            var response = await SendRequest<SentinelManagementRequestMessage, SentinelManagementResponseMessage>(request);
            if (response == null)
                throw new Exception($"No answer from the hub to {request.Action}");
            return response;
        }

        async Task<SentinelManagementResponseMessage> ManageOrThrowAsync(SentinelManagementRequestMessage request)
        {
            var response = await ManageAsync(request);
            if (!response.Success)
                throw new Exception(response.Text);
            return response;
        }

        public async Task<List<SentinelInfo>> GetClusterSentinels()
        {
            var response = await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.List });
            return (response.Sentinels ?? new SentinelInfo[0]).ToList();
        }

        public async Task<SentinelInfo> CreateSentinel(string name)
        {
            var response = await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.Create, Name = name });
            return response.Sentinels?.FirstOrDefault();
        }

        public async Task DeleteSentinel(string uniqueName, bool deleteSessions)
        {
            await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.Delete, UniqueName = uniqueName, DeleteSessions = deleteSessions });
        }

        public async Task ForceReconnect(string uniqueName)
        {
            await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.ForceReconnect, UniqueName = uniqueName });
        }

        public async Task UpdateSentinelName(string name, string uniqueName)
        {
            await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.Rename, Name = name, UniqueName = uniqueName });
        }

        /// <summary>
        /// A sentinel's record with the count of all its sessions and of those this Magneto watches.
        /// </summary>
        public async Task<Tuple<int, int, SentinelInfo>> GetSentinelInfo(long sentinelID)
        {
            var response = await ManageOrThrowAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.GetInfo, SentinelID = sentinelID });
            return Tuple.Create(response.AllSessions, response.AssociatedSessions, response.Sentinels?.FirstOrDefault());
        }

        /// <summary>(success, the link or the error)</summary>
        public async Task<Tuple<bool, string>> SendSentinelAutoConfigLink(string urlId)
        {
            var response = await ManageAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.SendAutoConfigLink, UniqueName = urlId });
            return Tuple.Create(response.Success, response.Text);
        }

        /// <summary>(success, the hub's answer or the error)</summary>
        public async Task<Tuple<bool, string>> SendMagicLink(string email, string message)
        {
            var response = await ManageAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.SendMagicLink, Email = email, Text = message });
            return Tuple.Create(response.Success, response.Text);
        }

        public async Task<(bool success, string link)> GetAutoSentinelConfigLink()
        {
            var response = await ManageAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.GetAutoConfigLink });
            return (response.Success, response.Text);
        }

        public async Task<(bool success, string link)> GetSentinelConfigLink(string uniqueName)
        {
            var response = await ManageAsync(new SentinelManagementRequestMessage { Action = SentinelManagementAction.GetConfigLink, UniqueName = uniqueName });
            return (response.Success, response.Text);
        }
    }
}
