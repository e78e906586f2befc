using App.Strings;
using CacheEntries;
using Events;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Remoting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Collector
{
    /// <summary>
    /// This class provides an object which connects via remoting to a proxy of the same class running somewhere, so
    /// the user can use it as tho it were running in the same process.
    /// </summary>
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        public async Task DeleteSquadAsync(string sSquadUniqueID)
        {
            ISquad oSquad = await this.persistence.GetSquadRepository().GetSquadAsync(sSquadUniqueID);
            if (oSquad != null)
                await this.persistence.GetSquadRepository().DeleteSquadAsync(oSquad.DbID);

            this.SquadDeleted?.Invoke();
        }

        private async Task ProcessSquadSessionsAsync(IEnumerable<ISquadSession> aoSessions)
        {
            Task[] oTasks = new Task[aoSessions.Count()];

            for (int nIndex = 0; nIndex < aoSessions.Count(); nIndex++)
            {
                int nIndex1 = nIndex;
                oTasks[nIndex1] = this.ProcessSquadSessionAsync(aoSessions.ElementAt(nIndex1));
            }

            await Task.WhenAll(oTasks);
        }

        private async Task ProcessSquadSessionAsync(ISquadSession oSession)
        {
            try
            {
                CollectorService oCollector = await this.GetCollectorAsync(oSession.SessionID, false, StringTable.GetString10());
                if (oCollector == null)
                    throw new Exception(StringTable.SessionNotFoundPrefix() + oSession.SessionID);

                await oCollector.SetConfigurationAsync(oSession.ConfigID);
                await oCollector.SetTraceIntervalAsync(TimeSpan.FromMilliseconds(oSession.TraceInterval));

                // Restart the session if it was running.
                if ((int)oSession.RunningState == 1)
                {
                    try
                    {
                        await oCollector.StartAsync();
                    }
                    catch (Exception ex)
                    {
                        this.errorCallback?.Invoke(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                this.errorCallback?.Invoke(ex);
            }
        }

        /// <summary>
        /// Opens the specified squad.
        /// </summary>
        /// <param name="sSquadUniqueID"> The unique ID of the squad. </param>
        /// <param name="bNewlyCreated"> if set to <c>true</c> the squad has just been created. </param>
        /// <returns> The result of the attempt to open the squad. </returns>
        /// <exception cref="SessionAlreadyInUseException"> Thrown if another instance is using this squad. </exception>
        public async Task<OpenSquadResult> OpenSquadInternalAsync(string sSquadUniqueID, bool bNewlyCreated)
        {
            OpenSquadResult result;

            // Is this already open?
            if (sSquadUniqueID == (this.activeSquad?.Guid.ToString()))
                return new OpenSquadResult() { Status = OpenSquadResultStatus.AlreadyOpen };

            try
            {
                // Open a new squad if necessary...
                await this.CloseDownSquadAsync();

                // Find the squad.
                ISquad oSquad = await this.persistence.GetSquadRepository().GetSquadAsync(sSquadUniqueID);
                if (oSquad == null)
                    return new OpenSquadResult() { Status = OpenSquadResultStatus.SquadNotFound };

                this.activeSquad = oSquad;

                // Cache the GUID.
                this.activeSquad.IsCurrentlyRunning = true;
                this.activeSquad.IsNewlyCreated = bNewlyCreated;

                // Persist the fact that this is in use.
                ServerSettings oSettings = PingServerService.SettingsProvider().GetServerSettings();
                oSettings.LastSquadGuid = this.activeSquad.Guid.ToString();
                PingServerService.SettingsProvider().SaveServerSettings(oSettings);

                // Create the mutex.            
                // The specifications said that the User interface should consider a short message saying 'another
                // instance is already using this squad database' as 'fatal'. This doesn't make much sense at 
                // Ping 1.3, since it's possible for several instances to hold the same squad database open at
                // the same time. But this may be required in the future, so I'm sticking with the spec and using
                // the 1.0 mutex approach, or at least close.
                if (!SessionLock.TryOpenExisting(StringTable.SquadLockPrefix() + sSquadUniqueID, out this.squadLock))
                    this.squadLock = new SessionLock(1, 1, StringTable.SquadLockPrefix() + sSquadUniqueID);

                if (!this.squadLock.TryEnter(200))
                {
                    this.squadLock = null;

                    throw new SessionAlreadyInUseException("The squad '" + oSquad.Description + "' is already " +
                                                           "being used by another instance of Seldevel and " +
                                                           "cannot be opened.");
                }

                // Restore the sessions of this squad.
                var aoSessions = await this.persistence.GetSquadRepository().GetSessionsAsync(oSquad.DbID);
                if (aoSessions.Any())
                    await this.ProcessSquadSessionsAsync(aoSessions);

                var aoSquadSummaries = await this.persistence.GetSquadRepository().GetSummariesAsync(oSquad.DbID);
                foreach (var oSquadSummary in aoSquadSummaries)
                {
                    var oSession = await SummarySession.CreateAsync(this,
                                              oSquadSummary.IsAllTargets,
                                              Transport, 
                                              oSquadSummary.Description,
                                              oSquadSummary.Guid.ToString());

                    oSession.PollInterval = oSquadSummary.DbID;

                    if (oSquadSummary.IsAllTargets)
                    {
                        this.allTargetsSession = oSession;
                        oSession.AddConfigIdChangedHandler(new CompletionHandler(this.OnSummaryConfigIdChanged));

                        continue;
                    }

                    foreach (var oUnitEntry in oSquadSummary.Entries)
                    {
                        var oCollector = await GetCollectorUnpooledAsync(oUnitEntry.SessionID);
                        if (oCollector != null)
                        {
                            await oSession.AddCollectorAsync(oCollector, oCollector.GetHost(oUnitEntry.HostID), oUnitEntry.DbID);
                        }
                    }

                    this.summarySessions.TryAdd(oSession.SessionId, oSession);

                    oSession.AddSummaryChangedHandler(new HostAddedHandler(this.OnSummaryChanged));
                    oSession.AddConfigIdChangedHandler(new CompletionHandler(this.OnSummaryConfigIdChanged));
                }

                SquadChanged?.Invoke(this.activeSquad);
                AllSessionsLoaded?.Invoke();

                result = new OpenSquadResult() { Status = OpenSquadResultStatus.Success };
            }
            catch (Exception)
            {
                this.activeSquad = null;

                await this.CloseDownSquadAsync();
                throw;
            }

            return result;
        }

        public async Task CloseSessionAsync(string sSessionID)
        {
            if (this.collectorSessions.TryGetValue(sSessionID, out CollectorService at))
                await this.CloseCollectorAsync(at, false);
        }

        public async Task AddHostToSummaryAsync(string sSummaryID, string sHostname, int nHostID)
        {
            ISummary at = FindSummaryByUniqueID(sSummaryID);
            if (at != null)
                await at.AddHostAsync(sHostname, nHostID);
        }

        public async Task<OpenSquadResult> OpenSquadAsync(string squad)
        {
            return await this.OpenSquadInternalAsync(squad, false);
        }
    }
}
