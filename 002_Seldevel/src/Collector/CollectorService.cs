/*
 * Part of a collector service that exposes its event subscriptions as paired add/remove methods,
 * keeps per-host alert flags and lazily created per-host collectors, and follows the current
 * persistence session. Updates arriving through OnSessionPersistenceUpdated can clear that
 * session, after which the persistence mode falls back to AdHoc. Several members lock on the
 * shared collection or session object they touch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CacheEntries;
using Caching;
using Events;
using Events2;
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Collector
{
	public partial class CollectorService : RemotableService, ICollector
	{
		#region Event handler accessors

		public void RemoveActiveChanged(Func<CollectorService, Hosts, Task> value) => this.hostResolver -= value;
		public void AddStateChanged(NextTraceStartedHandler value) => this.readyChanged += value;
		public void RemoveStateChanged(NextTraceStartedHandler value) => this.readyChanged -= value;
		public void AddFaultOccurred(Events.ErrorHandler value) => this.faultOccurred += value;
		public void RemoveFaultOccurred(Events.ErrorHandler value) => this.faultOccurred -= value;
		public void AddExceptionOccurred(Action<Exception> value) => this.exceptionOccurred += value;
		public void RemoveExceptionOccurred(Action<Exception> value) => this.exceptionOccurred -= value;
		public void AddTransitionOccurred(ConfigurationChangedHandler value) => this.syncHandler += value;
		public void RemoveTransitionOccurred(ConfigurationChangedHandler value) => this.syncHandler -= value;
		public void AddSessionChanged(TraceIntervalChangedHandler value) => this.retryHandler += value;
		public void RemoveSessionChanged(TraceIntervalChangedHandler value) => this.retryHandler -= value;
		public void AddAlertChanged(AlertHandler value) => this.alertChanged += value;
		public void RemoveAlertChanged(AlertHandler value) => this.alertChanged -= value;
		/// <summary>
		/// This overload takes a string handler, so it subscribes to logHandler, which carries
		/// plain messages, rather than to exceptionOccurred.
		/// </summary>
		public void AddExceptionOccurred(Action<string> value) => this.logHandler += value;
		public void RemoveExceptionOccurred(Action<string> value) => this.logHandler -= value;

		#endregion

		public TimeSpan TraceWindow
		{
			get => this.interval;
			set => this.interval = value;
		}

		/// <summary>
		/// The value is already at hand, so the async form just wraps it in a completed task.
		/// </summary>
		public Task<TimeSpan> GetTraceIntervalAsync() => Task.FromResult(this.TraceWindow);

		public TimeSpan GetTraceInterval() => this.TraceWindow;

		#region Collector callbacks

		public void RaiseFault(Exception ex) => this.faultOccurred?.Invoke(ex);

		private Task SkipSampleAsync(Sample collectionStart, bool needDatabaseClear) =>
			Task.CompletedTask;

		private void PublishErrorMessage(Exception ex) => this.logHandler?.Invoke(ex.Message);

		#endregion

		/// <summary>
		/// Returns whether a log handler was attached, so callers can fall back to another output
		/// when nothing is listening.
		/// </summary>
		public bool TryPublishMessage(string message)
		{
			if (this.logHandler != null)
			{
				this.logHandler(message);
				return true;
			}

			return false;
		}

		#region Sample callback

		public void OnSessionPersistenceUpdated(ISessionPersistenceUpdateArgs ua)
		{
			// Updates for any session other than the current one are ignored. A deletion clears
			// the field, so CurrentPersistenceMode then reports AdHoc.
			if (this.persistenceSession != null)
				lock (this.persistenceSession)
				{
					if (this.persistenceSession.GetName() != ua.SessionID)
						return;
					if (ua.UpdateType == SessionPersistenceUpdateType.SessionDeleted)
						this.persistenceSession = null;
				}
		}
		#endregion

		/// <summary>
		/// A host that has never been set counts as having no alert.
		/// </summary>
		public bool HostHasAlert(int hostId) => this.flags.TryGetValue(hostId, out var val) && val;
		public void SetHostHasAlert(int hostId, bool hasAlert)
		{
			// The event fires only when the stored value changes or the host is new. For example,
			// a first call with false for host 7 still fires, but a second identical call does
			// not.
			if (!this.flags.TryGetValue(hostId, out var current) || current != hasAlert)
			{
				this.flags[hostId] = hasAlert;
				this.hostAlertChanged?.Invoke(new HostHasAlertChangedArgs { HostID = hostId, HasAlert = hasAlert });
			}
		}

		public IHostEvents GetHostEvents(int hostId)
		{
			// The lookup and insert happen under one lock, so callers of this method for the same
			// host id share a single HostCollector.
			lock (this.entries)
			{
				this.entries.TryGetValue(hostId, out HostCollector? result);
				if (result == null)
				{
					result = new HostCollector(hostId, base.Transport);
					this.entries[hostId] = result;
				}
				return result;
			}
		}

		private Task FlushAsync() => Task.CompletedTask;

		public void AddSamples(List<CacheEntry> clockSigns)
		{
			this.StatusSource().a().A(clockSigns);
		}

		#region Private adjust helpers

		private bool ShouldSkipSample(long dbTimestampTicks, bool do_screen, bool timeGrid)
		{
			if (!this.StatusSource().a().D()) return true;
			// The timestamp is scaled before it is compared with the event duration in ticks. If
			// there is no duration, the nullable comparison is false and this check never skips.
			var bestEffortStep = dbTimestampTicks * ticksScale;
			var eventStep = this.StatusSource().a().d()?.GetDuration().Ticks;
			if (bestEffortStep < eventStep && !timeGrid) return true;
			if (!do_screen) return true;
			return false;
		}
		#endregion

		public Task<SessionPersistenceMode> GetPersistenceModeAsync() => Task.FromResult(this.CurrentPersistenceMode);
		public SessionPersistenceMode GetPersistenceMode() => this.CurrentPersistenceMode;
		/// <summary>
		/// With no current session the mode is AdHoc.
		/// </summary>
		public SessionPersistenceMode CurrentPersistenceMode => this.persistenceSession?.GetPersistence() ?? SessionPersistenceMode.AdHoc;

		public DynamicDnsMode GetDynamicDnsMode()
		{
			if (DynamicDnsGuard.A(this.configSource.c()))
			{
				return DynamicDnsMode.Auto;
			}

			return this.persistenceSession.GetDynamicDns();
		}

		public void Persistence(DateTime startTime)
		{
			var filter = new StartTimeFilter();
			filter.startTime = startTime;
			// The removal and the add happen under one lock, so other lockers never see the list
			// without the new range. The new range runs from the given start to the current UTC
			// time.
			lock (this.Records)
			{
				this.Records.RemoveAll(filter.IsAfterStart);
				this.Records.Add(new DateRange { End = Clock.UtcNow, Start = filter.startTime });
			}
		}

		public bool IsPaused2()
		{
			return this.Status() == CollectorStatus.Paused && this.PrimaryHost() != null && this.Status() != CollectorStatus.AdminPaused;
		}

		public bool IsTracingToFullRoute() => this.IsPaused();

		internal Task RunInBackground()
		{
			// v is started on the thread pool and not awaited. The returned task completes at
			// once, so it reports neither the completion nor the failure of v.
			Task.Run(this.v);
			return Task.CompletedTask;
		}
	}
}
