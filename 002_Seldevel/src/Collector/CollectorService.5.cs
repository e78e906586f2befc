using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using App.Strings;
using CacheEntries;
using MagHubShared.SessionSyncState;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Collector
{
    public partial class CollectorService
    {
        public async Task<IEnumerable<Sample>> GetSamplesAsync(long maxId, long afterId, int sentinelId, CancellationToken cancellationToken)
        {
            var filter = new RangeFilter();
            filter.maxTicks = maxId;
            filter.minTicks = afterId + 1;

            using (await this.Profile().A(StringTable.GetString1359(), new object[] { sentinelId, afterId, filter.maxTicks }))
            {
                Sample[] samples = await this.Session().A(this.Profile(), this.HostSet(), filter.minTicks, filter.maxTicks, sentinelId, cancellationToken);
                return samples.Where(filter.IsInRange).ToArray();
            }
        }

        public async Task<IEnumerable<CommentRecord>> GetCommentsAsync(long afterId)
        {
            await this.Session().A(this.Profile(), afterId);

            return this.Profile().d().A(comment => comment.C() > afterId)
                .GroupBy(DelegateCache.Instance.GetDataPointUnit)
                .Select(DelegateCache.Instance.LatestDataPoint)
                .OrderBy(DelegateCache.Instance.GetDataPointTimeAlt)
                .ToArray();
        }

        private async Task<long> GetLastCommentUpdateIdAsync()
        {
            return await this.persistenceSession.k();
        }

        public async Task VerifySyncStateAsync(SentinelSessionSyncState syncState)
        {
            lock (this.HostSet())
            {
                if (syncState.LastHostUpdateID > this.HostSet().LastUpdateNumber)
                {
                    this.exceptionOccurred?.Invoke(new Exception(string.Format(StringTable.GetString1360(), this.HostSet().LastUpdateNumber, syncState.LastHostUpdateID)));
                    this.exceptionOccurred?.Invoke(new Exception(string.Format(StringTable.GetString1361(), string.Join(", ", this.HostSet().GetHostsCopy().Select(DelegateCache.Instance.BuildHostKey)))));
                }

                if (syncState.LastRouteID > this.Profile().c().a())
                {
                    this.exceptionOccurred?.Invoke(new Exception(string.Format(StringTable.GetString1362(), this.Profile().c().a(), syncState.LastRouteID)));
                }
            }

            using (await this.Profile().A(StringTable.GetString1363(), Array.Empty<object>()))
            {
                if (this.Profile().D().Any() && this.Profile().D().Max(kvp => kvp.Value.Id()) < syncState.LastSampleSetID)
                {
                    await this.Session().B(syncState.LastSampleSetID);
                }
            }
        }

        private async Task<SentinelSessionSyncState> GetSentinelSessionSyncStateAsync()
        {
            var state = new SentinelSessionSyncState();
            lock (this.HostSet())
            {
                state.LastHostUpdateID = this.HostSet().LastUpdateNumber;
                state.LastRouteID = this.Profile().c().a();
            }

            using (await this.Profile().A(StringTable.GetString1364(), Array.Empty<object>()))
            {
                state.LastSampleSetID =
                    (this.Profile().D().Any() ? this.Profile().D().Max(kvp => kvp.Value.Id()) : -1);
            }

            SentinelSessionSyncState currentState = state;
            currentState.LastCommentUpdateID = await this.GetLastCommentUpdateIdAsync();

            return currentState;
        }

        /// <summary>
        /// Starts the collector and returns its resulting status.
        /// </summary>
        public async Task<Seldevel.Controller.CollectorStatus> Start()
        {
            {
                if (this.settings == null)
                {
                    throw new Exception(StringTable.GetString1365());
                }
                if (this.Status() == Seldevel.Controller.CollectorStatus.Running)
                {
                    return Seldevel.Controller.CollectorStatus.Running;
                }

                if (!this.IsPaused2())
                {
                    if (this.Status() != Seldevel.Controller.CollectorStatus.AdminPaused)
                    {
                        throw new Exception(StringTable.GetString1366() + this.Status());
                    }
                    else
                    {
                        throw new Exception(StringTable.GetString1367());
                    }
                }

                if (this.IsReady())
                {
                    throw new RequiresImportToStartException();
                }

                // When running for the first time, initialize timestamps.
                bool firstStart = false;
                if (this.StartedAt() == default(DateTime))
                {
                    this.SetStartedAt(Utils.Clock.UtcNow);
                    firstStart = true;
                }

                if (this.Mode == CollectorMode.Magneto)
                {
                    // Post start message.
                    this.outbox.Post(new MagHubShared.Messaging.Messages.MagnetoMessages.StartMessage { SentinelID = this.Sequence(), SessionID = this.GetSessionBytes() });

                    this.SetStatus(CollectorStatus.Running);
                }
                else
                {
                    this.SetStatus(Seldevel.Controller.CollectorStatus.Running);

                    this.transferQueue.A(this.LastSnapshot().CreateReport(true));
                }

                if (this.GetDynamicDnsMode() == DynamicDnsMode.Auto && this.S() && this.Mode != CollectorMode.Magneto)
                {
                    Task.Run(this.W);
                }
                await this.A(Seldevel.Controller.CollectorAction.Started, firstStart);
            }

            return this.Status();
        }

        public async Task WaitForPingAsync(bool useResolver)
        {
            if (this.outboxCancellation != null)
            {
                this.outboxCancellation.Cancel();
                this.outboxCancellation.Dispose();
                this.outboxCancellation = null;
            }

            while (!(this.outboxCancellation?.IsCancellationRequested ?? false) && this.Status() == Seldevel.Controller.CollectorStatus.Running && this.GetDynamicDnsMode() == DynamicDnsMode.Auto)
            {
                Events.HostInfo host = Events.HostInfo.A(this.GetSessionKey(), false);

                if (string.IsNullOrEmpty(host.b()))
                {
                    break;
                }

                if (this.outboxCancellation == null)
                {
                    this.outboxCancellation = new CancellationTokenSource();
                }
                if (useResolver && this.GetEngineState() != null)
                {
                    IPAddress? expectedIPAddress = null;
                    IEnumerable<IPAddress> addr = Array.Empty<IPAddress>();

                    try
                    {
                        addr = await this.GetEngineState().A(host.b(), System.Net.Sockets.AddressFamily.Unspecified);
                    }
                    catch
                    { }

                    if (host.C() == Events.Outcome.Choice2)
                    {
                        addr = addr.Where(ip => (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6));
                    }
                    else if (host.C() == Events.Outcome.Choice3)
                    {
                        addr = addr.Where(ip => (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork));
                    }

                    if (addr.Any() && !addr.Any(A))
                    {
                        expectedIPAddress = addr.First();
                    }

                    if (expectedIPAddress != null)
                    {
                        await this.OnTargetIpChangedAsync(expectedIPAddress, host);
                    }
                }

                await Task.Delay(TimeSpan.FromMinutes(5), this.outboxCancellation!.Token);
            }
        }

        private async Task OnTargetIpChangedAsync(System.Net.IPAddress newAddress, Events.HostInfo host)
        {
            var old = this.PrimaryHost().IPAddress;
            await this.HostSet().SetIPAddressAsync(this.PrimaryHost(), newAddress);

            bool createComment = PingServerService.d().GetServerSettings().DynamicDnsSettings.CreateComment;

            if (createComment &&
                this.Mode != CollectorMode.Magneto &&
                    !(this.Mode == CollectorMode.Sentinel && Profile().b() == DateTime.MaxValue &&
                Profile().C() == DateTime.MinValue))
            {
                try
                {
                    await this.UpdateCommentAsync(new CommentRecord(
                        Utils.Clock.UtcNow,
                        string.Format(StringTable.GetString1368(), host.b(), old, newAddress)
                    ), Seldevel.Model.CommentAction.Create);
                }
                catch (SessionHasNotBeenPersistedException)
                { }
            }

            this.disconnected?.Invoke(new TargetHostChangedArgs { CollectorID = this.UserName(), HostID = this.PrimaryHost().HostID, IPAddress = this.PrimaryHost().IPAddress });
        }
    }
}
