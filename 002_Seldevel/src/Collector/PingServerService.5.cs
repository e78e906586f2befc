/*
 * Looks up, closes and pauses live collectors, and reads or updates stored sessions for the
 * remoting server. Live collectors sit in three dictionaries: activeCollectors, collectorSessions
 * and legacySessions. Stored-session data goes through sessionStore. Several calls throw unless
 * persistence is initialized. Listing stored sessions sets each snapshot's state from its live
 * collector when one exists.
 */
using App.Strings;
using MetaUI;
using Remoting;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;


namespace Collector
{
	//  Implementation of IPingServer, which will be the gateway remoting interface for the server
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
	{
		async Task<CollectorService> GetCollectorAsync(string label)
		{
			CollectorService C;
			if (!this.activeCollectors.TryGetValue(label, out C))
			{
				// On a miss, waiting on the per-label semaphore and reading again lets the lookup
				// see a collector added while another holder had that semaphore. GetOrAdd reuses
				// the one semaphore per label.
				SemaphoreSlim orAdd = this.collectorLocks.GetOrAdd(label, (string key) => new SemaphoreSlim(1, 1));
				await orAdd.WaitAsync();
				try
				{
					this.activeCollectors.TryGetValue(label, out C);
				}
				finally
				{
					orAdd.Release();
				}
			}
			// A Sentinel collector is reported as null, so callers cannot tell it apart from a
			// missing one.
			return ((C != null && C.Mode == CollectorMode.Sentinel) ? null : C);
		}

		/// <summary>
		/// collectorSessions is checked before legacySessions. A missing session throws only when
		/// throwIfMissing is true.
		/// </summary>
		async Task CloseCollectorAsync(string sessionId, bool throwIfMissing)
		{
			CollectorService collector;
			if (this.collectorSessions.TryGetValue(sessionId, out collector))
			{
				await collector.CloseAsync(false);
			}
			else
			{
				CollectorService legacy;
				if (this.legacySessions.TryGetValue(sessionId, out legacy))
				{
					await legacy.CloseAsync(false);
				}
				else if (throwIfMissing)
				{
					throw new Exception(StringTable.CollectorNotFound());
				}
			}
		}

		public async Task<long> GetSampleCountForSessionAsync(string sessionId, CancellationToken token)
		{
			return await this.sessionStore.CountAsync(sessionId, token);
		}

		public async Task<ISessionSnapshot> GetStoredSessionSnapshotAsync(string sessionId)
		{
            return await this.sessionStore.GetSnapshotAsync(sessionId);
		}

		async Task<ISessionSnapshot[]> GetAllSnapshotsAsync()
		{
			return await this.LoadSnapshotsAsync();
		}

		public async Task<ISessionSnapshot[]> GetAllStoredSessionsAsync()
		{
			if (this.IsPersistenceInitialized() == false)
			{
				throw new Exception(StringTable.PersistenceNotReady());
			}
			ISessionSnapshot[] val0 = (await this.sessionStore.GetSnapshotsAsync());
			// Only snapshots still in the Unknown state with AdHoc or PersistLocally mode are
			// kept. All other snapshots are left out of the result.
			ISessionSnapshot[] B = val0.Where((ISessionSnapshot A) => A.State == SessionState.Unknown && (A.PersistenceMode == SessionPersistenceMode.AdHoc || A.PersistenceMode == SessionPersistenceMode.PersistLocally)).ToArray<ISessionSnapshot>();
			foreach (ISessionSnapshot C in B)
			{
				SessionState state = SessionState.Unknown;
				if (this.activeCollectors.TryGetValue(C.SessionID, out var A))
				{
					if (A.Status() == CollectorStatus.Running)
					{
						state = SessionState.Active;
					}
					else if (A.Status() == CollectorStatus.Paused)
					{
						state = SessionState.Pause;
					}
				}
				// With no running or paused collector, an AdHoc snapshot becomes WillDelete and a
				// PersistLocally one becomes Archived. For example, an AdHoc snapshot whose
				// collector is paused gets Pause instead.
				if (state == SessionState.Unknown)
				{
					state = ((C.PersistenceMode == SessionPersistenceMode.AdHoc) ? SessionState.WillDelete : SessionState.Archived);
				}
				C.State = state;
			}
			return B;
		}

		public async Task<bool> HasStoredSessionsAsync()
		{
            return await this.sessionStore.CheckAvailableAsync();
		}

		public async Task IncrementAdHocLoadCyclesAsync(int sessionIndex, bool wait)
		{
			if (this.IsPersistenceInitialized() == false)
			{
				throw new Exception(StringTable.PersistenceNotReady());
			}
			if (wait == true)
			{
                await this.sessionStore.StartSessionAsync(sessionIndex);
			}
			else
			{
				// With wait false, the method returns without awaiting StartSessionAsync, so its
				// outcome does not reach the caller.
				_ = Task.Run(async delegate
				{
					await this.sessionStore.StartSessionAsync(sessionIndex);
				});
			}
		}

		public async Task PauseAllRunningCollectorsAsync()
		{
			// The values are copied to a list before looping, and collectors are paused one at a
			// time.
			foreach (CollectorService item in this.collectorSessions.Values.ToList<CollectorService>())
			{
				if (item != null && item.Status() == CollectorStatus.Running)
				{
					await item.PauseAsync();
				}
			}
		}

        public async Task SaveMetaSettingsAsync(MetaSettings settings)
		{
			ServerSettings ServerSettings = new ServerSettings();
			// The settings are copied into a fresh ServerSettings and saved before the
			// configuration is saved.
			settings.Save(ServerSettings);
			PingServerService.GetPersistence().SaveServerSettings(ServerSettings);
			await this.SaveConfigurationAsync();
		}

		public async Task<string> DeleteSessionAsync(string sessionId)
		{
			if (this.IsPersistenceInitialized() == false)
			{
				throw new Exception(StringTable.PersistenceNotInitialized());
			}
			if (this.activeCollectors.TryGetValue(sessionId, out var collector))
			{
				// A live collector is closed first, keyed by its UserName() value, and no error is
				// raised if that key is not found.
				await this.CloseCollectorAsync(collector.UserName(), false);
			}
			return await this.sessionStore.GetSessionDataAsync(sessionId);
		}
	}
}
