/*
 * Keeps one GridRow per host of a traced route and refreshes those rows from an ICollector on a
 * background loop. Callers queue work with StoreSample for single host ids or ResetSamples for a
 * full reload, and both then call signal.A(). RunLoopAsync, started by Start, waits for the
 * interval and for signal.a(), then FetchStatsAsync drains the queue and asks the collector for
 * stats. ApplyStats resizes and updates the rows, and RecalculateItems derives the shared
 * sampleScale, isIdle and neighbour readings. Only the indexes that changed are passed to
 * samplesUpdated subscribers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Sessions;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
namespace App.Common
{
	public class RouteMonitor
	{
		/// <summary>
		/// One queued request: the time it was stored and, optionally, the route's host ids at that
		/// time, which FetchStatsAsync uses when the collector returns stats without RouteHosts.
		/// </summary>
		private class SampleBatch
		{
			private DateTime sampleTime;

			private int[] hostIds;

			public DateTime GetSampleTime()
			{
				return sampleTime;
			}

			public void SetSampleTime(DateTime i)
			{
				sampleTime = i;
			}

			public int[] GetHostIds()
			{
				return hostIds;
			}

			public void SetHostIds(int[] i)
			{
				hostIds = i;
			}
		}

		private ColumnDefCollection columnDefs;

		private CancellationTokenSource loopCancellation;

		private readonly MonitorContext context;

		private ICollector collector;

		private bool isIdle;

		private bool isRunning;

		private Func<IHost> currentHostSelector;

		private Func<IHost, bool> hostPredicate;

		private HostIndexHandler itemChanged;

		private BatchCompletedHandler samplesUpdated;

		private Action<Exception> errorRaised;

		public StateCodes GetTimeWindow()
		{
			return context.CP;
		}

		public TimeSpan GetInterval()
		{
			return interval;
		}

		public void SetInterval(TimeSpan i)
		{
			interval = i;
		}

		private ColumnDefCollection GetColumnDefs()
		{
			return columnDefs;
		}

		private void SetColumnDefs(ColumnDefCollection i)
		{
			columnDefs = i;
		}

		public Func<IHost> GetCurrentHostSelector()
		{
			return currentHostSelector;
		}

		public void SetCurrentHostSelector(Func<IHost> i)
		{
			currentHostSelector = i;
		}

		public Func<IHost, bool> GetHostPredicate()
		{
			return hostPredicate;
		}

		public void SetHostPredicate(Func<IHost, bool> i)
		{
			hostPredicate = i;
		}

		/// <summary>
		/// Lock-free subscribe: the combined delegate is written only if itemChanged still holds
		/// the value it was built from, otherwise the loop retries with the newer value, so two
		/// threads subscribing at once keep both handlers. The other five add and remove methods
		/// use the same pattern.
		/// </summary>
		public void AddItemChanged(HostIndexHandler i)
		{
			HostIndexHandler j = itemChanged;
			HostIndexHandler k;
			do
			{
				k = j;
				HostIndexHandler l = (HostIndexHandler)Delegate.Combine(k, i);
				j = Interlocked.CompareExchange(ref itemChanged, l, k);
			}
			while (j != k);
		}

		public void RemoveItemChanged(HostIndexHandler i)
		{
			HostIndexHandler j = itemChanged;
			HostIndexHandler k;
			do
			{
				k = j;
				HostIndexHandler l = (HostIndexHandler)Delegate.Remove(k, i);
				j = Interlocked.CompareExchange(ref itemChanged, l, k);
			}
			while (j != k);
		}

		public void AddSamplesUpdated(BatchCompletedHandler i)
		{
			BatchCompletedHandler j = samplesUpdated;
			BatchCompletedHandler k;
			do
			{
				k = j;
				BatchCompletedHandler l = (BatchCompletedHandler)Delegate.Combine(k, i);
				j = Interlocked.CompareExchange(ref samplesUpdated, l, k);
			}
			while (j != k);
		}

		public void RemoveSamplesUpdated(BatchCompletedHandler i)
		{
			BatchCompletedHandler j = samplesUpdated;
			BatchCompletedHandler k;
			do
			{
				k = j;
				BatchCompletedHandler l = (BatchCompletedHandler)Delegate.Remove(k, i);
				j = Interlocked.CompareExchange(ref samplesUpdated, l, k);
			}
			while (j != k);
		}

		public void AddErrorRaised(Action<Exception> i)
		{
			Action<Exception> j = errorRaised;
			Action<Exception> k;
			do
			{
				k = j;
				Action<Exception> l = (Action<Exception>)Delegate.Combine(k, i);
				j = Interlocked.CompareExchange(ref errorRaised, l, k);
			}
			while (j != k);
		}

		public void RemoveErrorRaised(Action<Exception> i)
		{
			Action<Exception> j = errorRaised;
			Action<Exception> k;
			do
			{
				k = j;
				Action<Exception> l = (Action<Exception>)Delegate.Remove(k, i);
				j = Interlocked.CompareExchange(ref errorRaised, l, k);
			}
			while (j != k);
		}

		public DisplaySettings GetDisplaySettings()
		{
			return context.Cq;
		}

		public int GetItemCount()
		{
			return items.Count;
		}

		/// <summary>
		/// A positive ScaleSampleTimesMS in the display settings overrides the scale computed by
		/// RecalculateItems; zero or less falls back to it.
		/// </summary>
		public float GetSampleScale()
		{
			if (GetDisplaySettings().ScaleSampleTimesMS > 0)
			{
				return GetDisplaySettings().ScaleSampleTimesMS;
			}
			return sampleScale;
		}

		public bool IsIdle()
		{
			return isIdle;
		}

		private TimeSpan interval = TimeSpan.FromMilliseconds(50.0);

		private readonly CancellationTokenSource pollCancellation = new CancellationTokenSource();

		/// <summary>
		/// Queued batches keyed by host id, with -1 reserved for the reset marker; storing again
		/// for the same id replaces the earlier batch, so only the newest per host is fetched.
		/// </summary>
		private readonly ConcurrentDictionary<int, SampleBatch> pendingSamples = new ConcurrentDictionary<int, SampleBatch>(2, 200);

		/// <summary>
		/// The list is replaced rather than edited, so methods copy it to a local first and keep
		/// stable indexes even if SyncHosts swaps it meanwhile.
		/// </summary>
		private ImmutableList<GridRow> items = ImmutableList.Create<GridRow>();

		private float sampleScale = 1f;

		public static float DefaultThreshold = 0.005f;

		private readonly A.Signal signal = new A.Signal();

		/// <summary>
		/// l seeds sampleScale until the first recalculation; k, if given, is copied into the
		/// immutable row list.
		/// </summary>
		public RouteMonitor(MonitorContext i, ColumnDefCollection j, IEnumerable<GridRow> k = null, float l = 1f)
		{
			sampleScale = l;
			context = i;
			SetColumnDefs(j);
			if (k != null)
			{
				items = ImmutableList.ToImmutableList(k);
			}
		}

		/// <summary>
		/// isRunning blocks a second Start while a loop runs, and each start gets a fresh
		/// CancellationTokenSource because a cancelled one cannot be reused.
		/// </summary>
		public void Start()
		{
			if (!isRunning)
			{
				isRunning = true;
				loopCancellation = new CancellationTokenSource();
				Task.Factory.StartNew(() => RunAsync(), TaskCreationOptions.LongRunning);
			}
		}

		/// <summary>
		/// The loop holds its own reference to the source it was given, so clearing the field does
		/// not affect it; it sees the cancellation only once its current awaits return.
		/// </summary>
		public void Stop()
		{
			isRunning = false;
			loopCancellation?.Cancel();
			loopCancellation = null;
		}

		public void SetCollector(ICollector i)
		{
			collector = i;
		}

		/// <summary>
		/// False for an empty list; otherwise compares the last row's host with the selector's
		/// result using ==.
		/// </summary>
		public bool IsLastItemCurrentHost()
		{
			if (GetItemCount() > 0)
			{
				return items.Last().A() == GetCurrentHostSelector()?.Invoke();
			}
			return false;
		}

		public ImmutableList<GridRow> GetItems()
		{
			return items;
		}

		/// <summary>
		/// Builds plain text: label/value header lines, a blank line, then a table with one line
		/// per row. When i is null the header comes from the current host and the time window, so a
		/// selector must be set; a supplied i needs at least one two-string entry, as Max throws on
		/// an empty list.
		/// </summary>
		public string BuildReport(List<List<string>> i = null)
		{
			List<string> list = new List<string>();
			if (i == null)
			{
				i = new List<List<string>>
				{
					new List<string>
					{
						StringTable.GetString132(),
						GetCurrentHostSelector().Invoke().PreferredName
					},
					new List<string>
					{
						StringTable.GetString133(),
						GetCurrentHostSelector().Invoke().IPAddress.ToString()
					},
					new List<string>
					{
						StringTable.GetString134(),
						$"{GetTimeWindow().g().ToLocalTime().ToString(StringTable.GetString60())}{StringTable.GetString61()}{GetTimeWindow().F().ToLocalTime().ToString(StringTable.GetString60())}"
					}
				};
			}
			// Labels are right-aligned to the longest one; with labels of 4 and 10 characters, the
			// 4-character one gets 6 leading spaces.
			int padWidth = i.Max((List<string> u) => u[0].Length);
			list.AddRange(from u in i
				select $"{u[0].PadLeft(padWidth)}{StringTable.GetString66()}{u[1]}");
			list.Add(string.Empty);
			// TraceSession2 contexts drop the first column, both in the header and in every row.
			bool isSessionContext = context is TraceSession2;
			List<string> list2 = new List<string>();
			if (!isSessionContext)
			{
				list2.Add(StringTable.GetString135());
			}
			list2.AddRange(new List<string> { StringTable.GetString136(), StringTable.GetString137(), StringTable.GetString138(), StringTable.GetString139(), StringTable.GetString140(), StringTable.GetString141() });
			List<List<string>> rows = new List<List<string>> { list2 };
			rows.AddRange(BuildRows());
			// Each column's width is its longest cell across header and rows; every cell but the
			// last is left-padded to it, and trailing whitespace is trimmed from the joined line.
			IEnumerable<int> widths = rows[0].Select((string u, int j) => rows.Max((List<string> row) => row[j].Length));
			list.AddRange(from row in rows
				select string.Join(StringTable.gS(), row.Select((string cell, int j) => (j >= row.Count - 1) ? cell : cell.PadLeft(widths.ElementAt(j)))).TrimEnd(Array.Empty<char>()));
			return string.Join(Environment.NewLine, list);

			List<List<string>> BuildRows()
			{
				List<List<string>> result = new List<List<string>>();
				foreach (GridRow item in items)
				{
					List<string> row = new List<string>();
					if (!isSessionContext)
					{
						// Only the last row, when it belongs to the current host and its g()
						// equals H(), shows StringTable.FY() in place of its slot number.
						if (item == items.Last() && item.A().HostID == GetCurrentHostSelector().Invoke().HostID && item.g() == item.H())
						{
							row.Add(StringTable.FY());
						}
						else
						{
							row.Add(item.a().ToString());
						}
					}
					row.AddRange(new List<string>
					{
						item.g().ToString(),
						Math.Round((double)item.o()).ToString(),
						float.IsNaN(item.F()) ? StringTable.GetString162() : item.F().ToString(StringTable.gs()),
						float.IsNaN(item.f()) ? StringTable.GetString162() : item.f().ToString(StringTable.gs()),
						float.IsNaN(item.e()) ? StringTable.GetString162() : item.e().ToString(StringTable.gs()),
						string.Format(StringTable.gT(), item.A().PreferredName, A.AddressClassifier.C(item.A().IPAddress))
					});
					result.Add(row);
				}
				return result;
			}
		}

		/// <summary>
		/// Returns early when stats are empty, so the row count is left as is even if RouteHosts
		/// differs. Otherwise syncs rows with RouteHosts, hands each row the stat with its host id,
		/// recalculates, and reports every index whose update returned true.
		/// </summary>
		private void ApplyStats(IRouteHostStats i)
		{
			if (i.Stats == null || i.Stats.Length == 0)
			{
				return;
			}
			Dictionary<int, GridRow> dictionary = new Dictionary<int, GridRow>();
			if (i.RouteHosts != null)
			{
				SyncHosts(i.RouteHosts, dictionary);
			}
			// Read after SyncHosts, which may have replaced items, so the loop sees the resized
			// list.
			ImmutableList<GridRow> immutableList = items;
			for (int j = 0; j < immutableList.Count; j++)
			{
				GridRow item = immutableList[j];
				IRouteHostStat routeHostStat = i.Stats.FirstOrDefault((IRouteHostStat u) => u.HostID == item.A().HostID);
				if (routeHostStat != null && item.a(routeHostStat))
				{
					dictionary[j] = item;
				}
			}
			RecalculateItems(immutableList, dictionary);
			if (samplesUpdated != null && dictionary.Count > 0)
			{
				samplesUpdated(immutableList.Count, dictionary, sampleScale, isIdle);
			}
		}

		/// <summary>
		/// First pass: the largest f() across rows becomes sampleScale, 0 when none is above 0, and
		/// isIdle holds only if no row has g() above 0.
		/// </summary>
		private void RecalculateItems(ImmutableList<GridRow> i, Dictionary<int, GridRow> j)
		{
			float num = 0f;
			bool flag = true;
			foreach (GridRow item in i)
			{
				if (item.f() > num)
				{
					num = item.f();
				}
				if (item.g() > 0)
				{
					flag = false;
				}
			}
			sampleScale = num;
			isIdle = flag;
			// For each row, the nearest earlier and later rows with a non-NaN e() and h() above 0
			// become Readings carrying their distance. Example: with rows 0 to 3 where only row 1
			// qualifies, row 3 gets a previous Reading at distance 2 and no next one.
			for (int l = 0; l < i.Count; l++)
			{
				Reading previousStat = null;
				for (int num3 = l - 1; num3 >= 0; num3--)
				{
					if (!float.IsNaN(i[num3].e()) && i[num3].h() > 0)
					{
						previousStat = new Reading(l - num3, i[num3].e());
						break;
					}
				}
				Reading nextStat = null;
				for (int num4 = l + 1; num4 < i.Count; num4++)
				{
					if (!float.IsNaN(i[num4].e()) && i[num4].h() > 0)
					{
						nextStat = new Reading(num4 - l, i[num4].e());
						break;
					}
				}
				// Every update is called even after one returns true, so all derived values are
				// applied; the row counts as changed if any of them returns true.
				bool changed = i[l].A(previousStat, nextStat);
				if (i[l].a(num))
				{
					changed = true;
				}
				if (i[l].D(flag))
				{
					changed = true;
				}
				if (i[l].d(GetHostPredicate().Invoke(i[l].A())))
				{
					changed = true;
				}
				if (changed)
				{
					j[l] = i[l];
				}
			}
		}

		/// <summary>
		/// Trims rows from the end or appends new ones until there is one row per host the
		/// collector returns for these ids. New rows take slot count + 1, so slots are 1-based:
		/// growing from 2 to 4 rows adds slots 3 and 4.
		/// </summary>
		private void SyncHosts(int[] i, Dictionary<int, GridRow> j)
		{
			IHost[] hosts = collector.GetHosts(i);
			int num = hosts.Length;
			while (items.Count > num)
			{
				items = items.RemoveAt(GetItemCount() - 1);
			}
			while (items.Count < num)
			{
				int count = items.Count;
				GridRow item = new GridRow(count + 1);
				item.p();
				items = items.Add(item);
			}
			IHost host = GetCurrentHostSelector().Invoke();
			// Each row is bound to the host at its position; the current host is matched by
			// reference, and rows whose update returns true are recorded as changed.
			for (ushort num2 = 0; num2 < items.Count; num2++)
			{
				GridRow row = items[num2];
				IHost host2 = hosts[num2];
				row.A(collector);
				if (row.A((ushort)(num2 + 1), object.ReferenceEquals(host2, host), host2))
				{
					j[num2] = row;
				}
			}
			// Pushes the current scale and idle flag into every row, new ones included, before
			// RecalculateItems recomputes both from the new stats.
			foreach (GridRow item2 in items)
			{
				item2.a(GetSampleScale());
				item2.D(isIdle);
			}
		}

		/// <summary>
		/// Reports only the first row with this host id, without changing it; nothing is raised
		/// when no row matches.
		/// </summary>
		public void RefreshHostItem(int i, bool j)
		{
			Dictionary<int, GridRow> dictionary = null;
			ImmutableList<GridRow> immutableList = items;
			for (int k = 0; k < immutableList.Count; k++)
			{
				if (immutableList[k].A().HostID == i)
				{
					dictionary = new Dictionary<int, GridRow> { { k, immutableList[k] } };
					break;
				}
			}
			if (dictionary != null && samplesUpdated != null)
			{
				samplesUpdated(immutableList.Count, dictionary, sampleScale, isIdle);
			}
		}

		/// <summary>
		/// Changes the first row with host id i through A(j, k) and reports that single row by its
		/// index in the snapshot.
		/// </summary>
		public void UpdateHostLabel(int i, string j, string k)
		{
			ImmutableList<GridRow> immutableList = items;
			GridRow item = immutableList?.FirstOrDefault((GridRow u) => u.A().HostID == i);
			if (item != null)
			{
				item.A(j, k);
				samplesUpdated?.Invoke(GetItemCount(), new Dictionary<int, GridRow> { { immutableList.IndexOf(item), item } }, sampleScale, isIdle);
			}
		}

		public void HandleHostIndexChange(int i, int j)
		{
		}

		/// <summary>
		/// Reapplies the host predicate to every row and reports only the rows whose d() call
		/// returns true.
		/// </summary>
		public void RefreshMatchingItems()
		{
			Dictionary<int, GridRow> dictionary = new Dictionary<int, GridRow>();
			ImmutableList<GridRow> immutableList = items;
			for (int i = 0; i < immutableList.Count; i++)
			{
				GridRow item = immutableList[i];
				if (item.d(GetHostPredicate().Invoke(item.A())))
				{
					dictionary.Add(i, item);
				}
			}
			if (dictionary.Count > 0 && samplesUpdated != null)
			{
				samplesUpdated(GetItemCount(), dictionary, sampleScale, isIdle);
			}
		}

		/// <summary>
		/// Returns the slot of the first row whose host equals i; since slots start at 1, 0 means
		/// no row matched.
		/// </summary>
		public int GetHostSlot(IHost i)
		{
			foreach (GridRow item in items)
			{
				if (item.A() == i)
				{
					return item.a();
				}
			}
			return 0;
		}

		/// <summary>
		/// Queues a batch for host id i, replacing any earlier one for that id, then calls
		/// signal.A(); RunLoopAsync awaits signal.a() before each pass.
		/// </summary>
		public void StoreSample(int i, DateTime j, int[] k)
		{
			SampleBatch batch = new SampleBatch();
			batch.SetSampleTime(j);
			batch.SetHostIds(k);
			pendingSamples[i] = batch;
			signal.A();
		}

		/// <summary>
		/// Clears all queued batches and leaves only the -1 marker, which makes the next
		/// FetchStatsAsync fetch every host for the time window instead of selected ids.
		/// </summary>
		public void ResetSamples(DateTime i)
		{
			pendingSamples.Clear();
			SampleBatch batch = new SampleBatch();
			batch.SetSampleTime(i);
			pendingSamples[-1] = batch;
			signal.A();
		}

		/// <summary>
		/// Fetches at once with pollCancellation instead of waiting for the loop; if the loop
		/// removes the marker first, this call finds nothing queued and returns.
		/// </summary>
		public async Task ResetSamplesAsync(DateTime i)
		{
			ResetSamples(i);
			await PollAsync();
		}

		public async Task PollAsync()
		{
			await FetchStatsAsync(pollCancellation.Token);
		}

		private Task RunAsync()
		{
			return RunLoopAsync(loopCancellation);
		}

		/// <summary>
		/// Snapshots the queue and removes each entry; only entries this call removed are handled,
		/// so two concurrent fetches do not both take one batch. The -1 marker, or an id with no
		/// row and no host ids, switches to a full fetch and stops draining, leaving the later
		/// snapshot entries queued.
		/// </summary>
		private async Task FetchStatsAsync(CancellationToken i)
		{
			if (collector == null)
			{
				return;
			}
			List<int> list = new List<int>();
			KeyValuePair<int, SampleBatch>[] array = pendingSamples.ToArray();
			DateTime dateTime = DateTime.MinValue;
			bool flag = false;
			int[] hostIds = null;
			KeyValuePair<int, SampleBatch>[] array2 = array;
			for (int j = 0; j < array2.Length; j++)
			{
				KeyValuePair<int, SampleBatch> entry = array2[j];
				if (pendingSamples.TryRemove(entry.Key, out var value))
				{
					if (entry.Key == -1)
					{
						flag = true;
						break;
					}
					list.Add(entry.Key);
					if (items.FirstOrDefault((GridRow u) => u.A().HostID == entry.Key) == null && value.GetHostIds() == null)
					{
						flag = true;
						break;
					}
					// Only the newest batch that carries host ids supplies them, for filling
					// RouteHosts when the collector leaves it null.
					if (value.GetSampleTime() > dateTime)
					{
						dateTime = value.GetSampleTime();
						if (value.GetHostIds() != null)
						{
							hostIds = value.GetHostIds();
						}
					}
				}
			}
			// Both window bounds are read once so either fetch path uses the same values.
			DateTime item = context.CP.F();
			DateTime item2 = context.CP.g();
			if (flag)
			{
				// Full fetch over the window; a result arriving after cancellation is discarded.
				IRouteHostStats stats = await collector.GetTraceStatsAsync(item2, item, GetColumnDefs().CUA.j(), i);
				if (i.IsCancellationRequested)
				{
					return;
				}
				if (stats != null)
				{
					stats.SetStatDefs(GetColumnDefs().CUA);
					if (stats.RouteHosts == null)
					{
						stats.RouteHosts = hostIds;
					}
					ApplyStats(stats);
				}
				return;
			}
			if (list.Count <= 0)
			{
				return;
			}
			// Per-host fetch for the removed ids only; as on the full path, a result seen after
			// cancellation is dropped.
			IRouteHostStats obj = await collector.GetTraceStatsByHostIDsAsync(list.ToArray(), item2, item, GetColumnDefs().CUA.j());
			if (!i.IsCancellationRequested && obj != null)
			{
				obj.SetStatDefs(GetColumnDefs().CUA);
				if (obj.RouteHosts == null)
				{
					obj.RouteHosts = hostIds;
				}
				ApplyStats(obj);
			}
		}

		/// <summary>
		/// Each pass waits the interval, skipped when the interval is zero or the time window's A()
		/// is true, then awaits signal.a(), calls signal.B(), and fetches only when a collector is
		/// set and something is queued. A Closed collector or OperationCanceledException ends the
		/// loop; any other exception goes to errorRaised and the next pass runs.
		/// </summary>
		private async Task RunLoopAsync(CancellationTokenSource i)
		{
			while (!i.IsCancellationRequested)
			{
				try
				{
					if (interval.Ticks > 0 && !GetTimeWindow().A())
					{
						await Task.Delay(GetInterval());
					}
					await signal.a();
					signal.B();
					if (i.IsCancellationRequested)
					{
						break;
					}
					if (collector == null || pendingSamples.Count == 0)
					{
						continue;
					}
					if (await collector.GetStatusAsync() == CollectorStatus.Closed)
					{
						break;
					}
					await FetchStatsAsync(i.Token);
				}
				catch (OperationCanceledException)
				{
					break;
				}
				catch (Exception value)
				{
					errorRaised?.Invoke(value);
				}
			}
		}

		/// <summary>
		/// Unlike Stop, calls signal.A() and also cancels pollCancellation, which is readonly and
		/// never recreated, so later PollAsync and ResetSamplesAsync calls run with an already
		/// cancelled token.
		/// </summary>
		public void Shutdown()
		{
			signal.A();
			pollCancellation.Cancel();
			loopCancellation?.Cancel();
		}
	}
}
