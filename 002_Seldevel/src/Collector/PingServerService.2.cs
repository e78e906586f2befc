/*
 * Handles collector events and queries for the ping server: it reacts to trace-interval and
 * final-hop changes, looks up collectors, builds per-request trace statistics, and creates or
 * reopens sessions. Interval changes and session reopening both lead into UpdateSquadSessionAsync,
 * which takes a snapshot of the collector's state as a SquadSession and saves it through storage.
 * The shared activeSquad and sentinelSquad fields decide which squad database ID that snapshot
 * carries. Stats lookups never fail as a whole, because each request gets its own entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;
using Events;
using Remoting;
using Sessions;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

using static App.Strings.StringTable;

using HostIdentity = Targets.EntityId;
namespace Collector
{
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        /// <summary>
        /// Events for unknown collector IDs are ignored. Otherwise the squad session is saved again
        /// so that its stored TraceInterval matches the new value.
        /// </summary>
        private async Task OnTraceIntervalChangedAsync(ITraceIntervalChangedArgs args)
        {
            CollectorService collector = FindCollector(args.CollectorID);
            
            if(collector != null)
                await UpdateSquadSessionAsync(collector);
        }

        private async Task OnFinalHopOnlyChangedAsync(IFinalHopOnlyChangedArgs args)
        {
            CollectorService collector = FindCollector(args.CollectorID);

            if(collector != null)
            {
                ICollectorOptions options = collector.Session();
                // The pinned flag is the inverse of the paused state, so a paused collector ends
                // up unpinned and a running one pinned.
                await options.ApplyPinned(!collector.IsPaused());
            }
        }

        private async Task UpdateSquadSessionAsync(CollectorService collector)
        {
            // The two squad gaps are handled differently: a non-Sentinel collector with no active
            // squad returns silently, while a Sentinel collector with no sentinelSquad throws
            // below.
            if(collector.Mode != CollectorMode.Sentinel && activeSquad == null)
                return;

            int squadDbId;

            if(collector.Mode == CollectorMode.Sentinel)
            {
                if(sentinelSquad == null)
                {
                    throw new Exception(GetString1650() + collector.HostName() + GetString1651());
                }

                squadDbId = sentinelSquad.DbID;
            }
            else
            {
                squadDbId = activeSquad.DbID;
            }

            SquadSession session = new SquadSession();
            // A collector without a configuration ID is stored with the all-zero GUID string.
            session.ConfigID = collector.ConfigurationId() ?? Guid.Empty.ToString();
            // The interval is cast to whole milliseconds, so a 1.5 s interval becomes 1500 and any
            // fraction of a millisecond is dropped.
            session.TraceInterval = (int)(await collector.GetTraceIntervalAsync()).TotalMilliseconds;
            session.SquadDbID = squadDbId;
            session.SessionID = collector.HostName();
            // RunningState becomes 1 for Running and 0 otherwise. The next check then overrides it
            // with 2 for AdminPaused.
            session.RunningState = collector.Status() == CollectorStatus.Running ? 1 : 0;

            if(collector.Status() == CollectorStatus.AdminPaused)
            {
                session.RunningState = 2;
            }

            await storage.Squads().SaveSquadSessionAsync(session);
        }
        
        /// <summary>
        /// Gets a collector by its id, throwing if no collector with the given ID exists.
        /// </summary>
        public async Task<ICollector> GetCollectorByIDAsync(string collectorId)
        {
            // Unlike GetAddressForHostIDAsync, a missing collector here raises
            // InvalidOperationException rather than returning null.
            CollectorService collector = await GetCollectorAsync(collectorId);

            if(collector == null)
            {
                throw new InvalidOperationException(GetString1652() + collectorId + GetString1653());
            }
            
            return collector;
        }

        /// <summary>
        /// Gets an IP address in text form for the given host, or null if no such host exists.
        /// </summary>
        public async Task<string> GetAddressForHostIDAsync(string hostId)
        {
            CollectorService collector = await GetCollectorAsync(hostId);

            // The returned text is the collector's UserName(), or null when no collector matches
            // hostId.
            return collector?.UserName();
        }

        /// <summary>
        /// Gets a stat blob for the given routes and hops for a given time period. Stats are returned in the order
        /// requested by the IPingserverWebStatRequest array. The stat blob is zero-length in the return
        /// value if the request failed.
        /// </summary>
        public async Task<TraceStats[]> GetTraceStatsByWebRequestsAsync(IPingserverWebStatRequest[] requests, int[] statOptions)
        {
            List<TraceStats> results = new List<TraceStats>();

            // Each request adds exactly one entry (success, empty or error), so the result stays
            // index-aligned with requests.
            foreach(IPingserverWebStatRequest request in requests)
            {
                try
                {
                    // A malformed ID makes Parse throw. The catch below turns that into an error
                    // entry for this request only, and the loop continues.
                    HostIdentity hostIdentity = HostIdentity.Parse(request.ID);
                    CollectorService collector = await GetCollectorAsync(hostIdentity.GetCollectorId());
                    IRouteHostStats stats = null;

                    if(collector != null)
                    {
                        // If the identity carries no host ID, host 1 is used. Only the first stat
                        // set returned is kept.
                        stats = await collector.GetTraceStatsByHostIDsAsync(new int[] { hostIdentity.GetHostId() ?? 1 }, request.Start, request.End, statOptions);
                    }

                    // If the collector was not found, stats stays null and this takes the empty
                    // branch. A null Stats array also lands there, because a lifted comparison
                    // with null yields false.
                    if(stats != null && stats.Stats?.Length > 0)
                    {
                        IHost host = collector.GetHost(hostIdentity.GetHostId() ?? 1);
                        
                        TraceStatsEntry entry = new TraceStatsEntry();
                        entry.SetAddress(host.IPAddress.ToString());
                        // A non-empty alias wins over the host's preferred name.
                        entry.SetComment(string.IsNullOrEmpty(host.AliasName) ? host.PreferredName : host.AliasName);
                        entry.SetCondition(collector.Label());
                        entry.SetStatData(stats.Stats[0].StatValues);

                        results.Add(entry);
                    }
                    else
                    {
                        TraceStatsEntry emptyEntry = new TraceStatsEntry();
                        emptyEntry.SetAddress(GetString1654());
                        emptyEntry.SetComment(GetString1655());
                        emptyEntry.SetCondition(GetString10());
                        emptyEntry.SetStatData(Array.Empty<byte>());

                        results.Add(emptyEntry);
                    }
                }
                catch(Exception ex)
                {
                    // The error entry uses a zero-length stat blob, which callers treat as
                    // failure. The callback gets a new exception whose message includes the
                    // request ID and whose inner exception is the original.
                    TraceStatsEntry errorEntry = new TraceStatsEntry();
                    errorEntry.SetAddress(GetString1656());
                    errorEntry.SetComment(ex.Message + GetString1657() + request.ID + GetString117());
                    errorEntry.SetCondition(GetString10());
                    errorEntry.SetStatData(Array.Empty<byte>());

                    results.Add(errorEntry);

                    errorCallback?.Invoke(new Exception(ex.Message + GetString1657() + request.ID + GetString117(), ex));
                }
            }

            return results.ToArray();
        }

        public async Task<ICollectorOptions> CreateNewSessionAsync(string sessionId, string configId, string label, long sampleSetId, long hostUpdateId)
        {
            // A collector that is already open under this ID is closed before its stored session
            // is deleted, so the new session fully replaces it.
            CollectorService existing = await GetCollectorAsync(sessionId);

            if(existing != null)
            {
                await existing.CloseAsync(false);
            }

            await DeleteSessionAsync(sessionId);

            // New sessions are always created in Scheduled mode. After creation they are switched
            // to local persistence.
            ICollectorOptions createdSession = await sessionService.CreateSession(sessionId, configId, GetString10(), label, sampleSetId, hostUpdateId, Seldevel.Controller.CollectorMode.Scheduled, false, false, 0L);

            await createdSession.ApplyPersistence(SessionPersistenceMode.PersistLocally);

            return createdSession;
        }

        public async Task<CollectorService> SetConfigID(string sessionId, MagHubShared.SessionSyncState.ISessionSyncState syncState)
        {
            // The incoming sync state is copied into a SentinelSessionSyncState keyed by
            // sessionId. It is saved before the collector is opened.
            MagHubShared.SessionSyncState.SentinelSessionSyncState syncRecord = new MagHubShared.SessionSyncState.SentinelSessionSyncState();
            syncRecord.SessionUniqueID = sessionId;
            syncRecord.LastRouteID = syncState.LastRouteID;
            syncRecord.LastCommentUpdateID = syncState.LastCommentUpdateID;
            syncRecord.LastExceptionBundleID = syncState.LastExceptionBundleID;
            syncRecord.LastHostUpdateID = syncState.LastHostUpdateID;
            syncRecord.LastSampleSetID = syncState.LastSampleSetID;

            await sessionService.SaveSyncState(syncRecord);

            CollectorService collector = await OpenCollectorAsync(sessionId, true, GetString10());

            // This can throw if the opened collector is in Sentinel mode and sentinelSquad has not
            // been set.
            await UpdateSquadSessionAsync(collector);

            return collector;
        }
    }
}
