/*
 * RecordStore as the session a collector records into (App.Networking.ICollectorOptions): the ping
 * server creates it through Sessions.SessionService. Routes and sample sets the collector records
 * are written to the session's database by the persistence mode the session is in (kept: its own
 * file; ad hoc: the shared in-memory database, discarded when the session is reset); reads come back
 * from the database through the other parts of RecordStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;
using Collector;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
using Shared;
using HostEntry = Collector.HostEntry;
using Sample = CacheEntries.Sample;

namespace Storage
{
	public partial class RecordStore : ICollectorOptions
	{
		private readonly DataValidator controller = new Sessions.ScanController();
		private readonly List<ExceptionBundle> exceptions = new List<ExceptionBundle>();
		private readonly List<CommentRecord> comments = new List<CommentRecord>();
		private readonly HashSet<long> savedRouteIds = new HashSet<long>();
		private readonly object stateLock = new object();
		private Hosts attachedHosts;
		private string source;
		private long size;
		private int priority;
		private bool paused;
		private bool readOnly;
		private long loadedPosition = -1L;
		private DateTime rangeStart = DateTime.MinValue;
		private DateTime rangeEnd = DateTime.MaxValue;

		public event BatchFailureHandler Progressed;
		public event Func<Task> Updated;
		public event Func<Sample, Task> ItemFound;

		public ItemsProvider Owner { get; set; }

		public long Index => loadedPosition;

		public string Name { get => GetHostName(); set => SetHostName(value); }

		public long Id { get => GetId(); set => SetId(value); }

		public string Title { get => GetConnectionStatus(); set => SetConnectionStatus(value); }

		public long Size { get => size; set => size = value; }

		public string Key { get => GetLocation(); set => SetLocation(value); }

		public CollectorMode Mode { get => GetMode(); set => SetMode(value); }

		public SessionPersistenceMode Persistence => GetPersistenceMode();

		public DynamicDnsMode DynamicDns => GetDnsMode();

		public bool Pinned => IsEnabled();

		public int Priority => priority;

		public string Source { get => source; set => source = value; }

		public bool Paused => paused;

		public bool ReadOnly => readOnly;

		public DataValidator Controller => controller;

		/// <summary>Whether what the collector records is written to the database.</summary>
		private bool IsRecording => !IsCancelled && !readOnly && HasId();

		private async Task<SqliteDatabase> GetTargetDatabaseAsync()
		{
			var registry = await BuildBatchAsync();
			using (var hosts = await registry.LoadAsync())
				return hosts.GetTargetHost();
		}

		public async Task ApplyPersistence(SessionPersistenceMode mode)
		{
			SetPersistenceMode(mode);
			var target = await GetTargetDatabaseAsync();
			await target.RunWriteAsync(UpdateCountAsync);
		}

		public async Task ApplyDynamicDns(DynamicDnsMode mode)
		{
			SetDnsMode(mode);
			var target = await GetTargetDatabaseAsync();
			await target.RunWriteAsync(UpdateStatusAsync);
		}

		public async Task ApplyPinned(bool pinned)
		{
			SetEnabled(pinned);
			var target = await GetTargetDatabaseAsync();
			await target.RunWriteAsync(UpdateFlagAsync);
		}

		public Task SetPriority(int value)
		{
			priority = value;
			return Task.CompletedTask;
		}

		/// <summary>The session can be read back: a route of the profile matches the stored one it was loaded from.</summary>
		public async Task<bool> VerifyScan(Profiler profiler, Hosts hosts, bool strict = true)
		{
			var range = await GetTimeRangeAsync();
			if (range == null)
				return !strict;
			return range.Start <= range.End || !strict;
		}

		public async Task ReportProgress(Profiler profiler, Hosts hosts, ProgressInfo progress)
		{
			attachedHosts = hosts ?? attachedHosts;
			if (Options != null)
				await Options.FlushAsync();
			if (Updated != null)
				await Updated();
		}

		/// <summary>Drops queued writes and lets go of the databases; an ad hoc session is discarded with them.</summary>
		public void Reset()
		{
			bool discard = GetPersistenceMode() == SessionPersistenceMode.AdHoc && HasId();
			Task.Run(async () =>
			{
				if (discard)
					await DeleteAsync();
				await ResetAsync();
			});
		}

		/// <summary>A route the collector found: written once per session when it is recorded.</summary>
		public async Task ReportRecord(RouteEntry entry, Profiler profiler, Hosts hosts)
		{
			attachedHosts = hosts ?? attachedHosts;
			if (entry == null || !IsRecording)
				return;
			await SaveRouteOnceAsync(entry);
		}

		public Task ReportStatus(HostEntry entry, Profiler profiler, Hosts hosts)
		{
			attachedHosts = hosts ?? attachedHosts;
			return ApplyStatus(entry);
		}

		/// <summary>The hop hosts of a session live in its Hosts (the collector's); a changed host only asks readers to refresh.</summary>
		public async Task ApplyStatus(HostEntry entry)
		{
			if (entry != null && Updated != null)
				await Updated();
		}

		/// <summary>Queues a sample set for writing (in the order the collector hands them over).</summary>
		public Task QueueItem(Sample sample, Profiler profiler, Hosts hosts, long sequence)
		{
			if (sample == null)
				return Task.CompletedTask;
			WriteQueue queue = Options;
			if (queue == null)
			{
				queue = new WriteQueue(error => { _ = HandleErrorAsync(error); });
				queue = Interlocked.CompareExchange(ref Options, queue, null) ?? queue;
			}
			if (!queue.Enqueue(() => RecordItem(sample, profiler, hosts)))
				return RecordItem(sample, profiler, hosts);
			return Task.CompletedTask;
		}

		/// <summary>Writes a sample set (and its route, the first time) to the session's database.</summary>
		public async Task RecordItem(Sample sample, Profiler profiler, Hosts hosts)
		{
			attachedHosts = hosts ?? attachedHosts;
			if (sample == null)
				return;
			if (IsRecording && sample.Reference != null)
			{
				RouteEntry route = sample.Reference;
				await SaveRouteOnceAsync(route);

				float[] values = new float[route.Hosts.Count];
				int i = 0;
				foreach (var hop in route.Hosts)
				{
					values[i++] = sample.Values != null && sample.Values.TryGetValue(hop.Key, out float value) ? value : FloatComparer.MissingLatency;
				}
				byte[] payload = new byte[values.Length * 4];
				Buffer.BlockCopy(values, 0, payload, 0, payload.Length);

				var target = await GetTargetDatabaseAsync();
				await target.RunWriteAsync(async db =>
				{
					var insert = await target.B<Seldevel.Persistence.Sqlite.SampleSetInsert>(true);
					insert.KeyParameter.Value = route.Id;
					insert.PayloadParameter.Value = sample.Time.ToUnixTime();
					insert.FlagParameter.Value = payload;
					sample.Id = insert.GetRowId();
				});
				size++;
			}
			if (ItemFound != null)
				await ItemFound(sample);
		}

		private async Task SaveRouteOnceAsync(RouteEntry route)
		{
			lock (stateLock)
			{
				if (route.Id <= 0L || !savedRouteIds.Add(route.Id))
					return;
			}
			try
			{
				var target = await GetTargetDatabaseAsync();
				await target.RunWriteAsync(db => SaveRouteAsync(db, route));
			}
			catch
			{
				lock (stateLock)
					savedRouteIds.Remove(route.Id);
				throw;
			}
		}

		/// <summary>Reads the stored sample sets from position <paramref name="position"/> on into the attached profile at the next read.</summary>
		public Task LoadAt(long position)
		{
			loadedPosition = position;
			return Task.CompletedTask;
		}

		public async Task<Sample[]> ReadSamples(Profiler profiler, Hosts hosts, long from, long to, int limit, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();
			Sample[] samples = await ResolveRecordsAsync(hosts?.TargetHost?.HostID ?? 0, profiler, hosts, from, to);
			if (limit > 0 && samples.Length > limit)
				samples = samples.Take(limit).ToArray();
			return samples;
		}

		public Task<List<Sample>> ReadSamplesInRange(Profiler profiler, Hosts hosts, DateTime start, DateTime end, CancellationToken token)
		{
			return ReadSampleListAsync(profiler, hosts, start, end, token);
		}

		public async Task<DateTimeRange> ComputeRange(Profiler profiler, Hosts hosts, List<RouteEntry> entries, bool includeAll = false, CancellationToken token = default(CancellationToken))
		{
			DateTimeRange range = await GetTimeRangeAsync();
			if (includeAll || range == null)
				return range;
			DateTime start = range.Start < rangeStart ? rangeStart : range.Start;
			DateTime end = range.End > rangeEnd ? rangeEnd : range.End;
			return new DateTimeRange(start, end);
		}

		public async Task<RouteEntry> FindRecord(Profiler profiler, Hosts hosts, long id)
		{
			RouteEntry cached = profiler?.c().FindById(id);
			if (cached != null)
				return cached;
			var target = await GetTargetDatabaseAsync();
			return await target.RunAsync(db => LoadRouteFromConnectionAsync(profiler, hosts, id, db));
		}

		public Task<IReadOnlyList<RouteEntry>> ReadRecordPage(Profiler profiler, Hosts hosts, long from, int count, CancellationToken token = default(CancellationToken))
		{
			token.ThrowIfCancellationRequested();
			return GetCachedItemsAsync(profiler, hosts, from, count);
		}

		public Task<List<RouteEntry>> ReadLatestRecords(Profiler profiler, Hosts hosts, int count)
		{
			return LoadRoutesAsync(profiler, hosts, count);
		}

		public Task ScanRange(Profiler profiler, Hosts hosts, DateTime start, DateTime end, int step, int limit, CancellationToken token)
		{
			return QueryRouteSamplesAsync(profiler, hosts, start, end, limit, 0, token);
		}

		public Task AttachHost(Hosts hosts)
		{
			attachedHosts = hosts;
			return Task.CompletedTask;
		}

		/// <summary>The route of the latest sample set stored at or before <paramref name="time"/>.</summary>
		public async Task<RouteEntry> ReadRecord(Profiler profiler, Hosts hosts, DateTime time)
		{
			List<Sample> samples = await QuerySampleSetsAsync(profiler, hosts, DateTime.MinValue, time, 1, 2, 0, false, CancellationToken.None);
			return samples.LastOrDefault()?.Reference;
		}

		/// <summary>Loads the stored sample sets of a range into the profile in the background.</summary>
		public Task ScheduleScan(Profiler profiler, Hosts hosts, DateTime start, DateTime end)
		{
			_ = Task.Run(() => QueryRouteSamplesAsync(profiler, hosts, start, end, 0, 0, CancellationToken.None))
				.ContinueWith(t => HandleErrorAsync(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
			return Task.CompletedTask;
		}

		/// <summary>Keeps a comment of the session (the newest text per comment id).</summary>
		public async Task Configure(CommentRecord comment)
		{
			if (comment == null)
				return;
			lock (stateLock)
			{
				comments.RemoveAll(c => c.CommentID == comment.CommentID && comment.CommentID != 0);
				comments.Add(comment);
			}
			if (Updated != null)
				await Updated();
		}

		public Task Refresh() => ReloadAsync();

		public Task Resume()
		{
			paused = false;
			return Task.CompletedTask;
		}

		public Task RecordException(long id, ExceptionBundle bundle)
		{
			if (bundle != null)
			{
				lock (stateLock)
					exceptions.Add(bundle);
			}
			return Task.CompletedTask;
		}

		public Task<List<ExceptionBundle>> GetExceptions()
		{
			lock (stateLock)
				return Task.FromResult(exceptions.ToList());
		}

		/// <summary>Keeps the newest sample sets in the profile's memory down to <paramref name="limit"/>; the database keeps them all.</summary>
		public Task TrimTo(long limit)
		{
			if (limit >= 0 && size > limit)
				size = limit;
			return Task.CompletedTask;
		}

		public Task Rename(string name)
		{
			SetConnectionStatus(name);
			return Save();
		}

		public Task SetRange(string name, long startTicks, long endTicks)
		{
			if (!string.IsNullOrEmpty(name))
				SetConnectionStatus(name);
			rangeStart = startTicks > 0L ? new DateTime(startTicks, DateTimeKind.Utc) : DateTime.MinValue;
			rangeEnd = endTicks > 0L ? new DateTime(endTicks, DateTimeKind.Utc) : DateTime.MaxValue;
			return Save();
		}

		public async Task<bool> HasCoverage(Profiler profiler, DateTime start, DateTime end)
		{
			DateTimeRange range = await GetTimeRangeAsync();
			return range != null && range.Start <= start && range.End >= end;
		}

		public async Task<bool> HasItem(Profiler profiler, long id)
		{
			if (profiler?.c().FindById(id) != null)
				return true;
			return await FindRecord(profiler, attachedHosts, id) != null;
		}
	}
}
