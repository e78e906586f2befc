/*
 * Caches records of type T in fixed-width time slots, loads missing slots through a
 * caller-supplied fetch delegate, and serves ranges, neighbours, counts and eviction from memory.
 * GetRangeAsync is the loading path. Under a one-slot semaphore it claims placeholder buckets for
 * missing slots, then releases the lock while the fetch runs, then files the fetched records into
 * those buckets and signals a shared completion. Readers that meet a bucket with a pending
 * completion either wait on it or fall back to GetRangeAsync. Every dictionary access happens
 * while holding the semaphore, and each wait on it gives up after 60 seconds with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Immutable;
using Seldevel.Utils;

namespace Caching
{
    public class TimeSeriesCache<T>
    {
        /// <summary>
        /// Sets the width of one slot, and ToSlot and FromSlot are its only users here. Changing it
        /// while buckets exist makes their keys refer to different times.
        /// </summary>
        public TimeSpan EntryLifetime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Incremented with Interlocked by GetRangeAsync: a full miss when the missing span reaches
        /// both ends of the requested slots, a partial miss when it covers less, and a hit when
        /// nothing was missing.
        /// </summary>
        public int PartialMissCount = 0;
        public int FullMissCount = 0;

        public int HitCount = 0;

        /// <summary>
        /// Both delegates must be set before GetRangeAsync is called, which throws otherwise. The
        /// selector decides the slot a record is filed under and whether it passes the query
        /// windows.
        /// </summary>
        public Func<T, DateTime> TimestampSelector;
        public Func<DateTime, DateTime, CancellationToken, Task<IEnumerable<T>>> Fetcher;
        public event LogWriter Log;
        /// <summary>
        /// Keyed by slot number. A slot with no entry was never loaded, or was evicted, removed or
        /// rolled back.
        /// </summary>
        readonly Dictionary<int, Bucket> buckets = new Dictionary<int, Bucket>();
        readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Items stays null until a fetched record lands in the slot. Pending holds the completion
        /// of the fetch that created the bucket and is reset to null once that fetch settles, so a
        /// non-null Pending marks data that is not ready.
        /// </summary>
        class Bucket
        {
            internal List<T> Items;
            internal DateTime LastAccess;
            internal TaskCompletionSource<bool> Pending;
        }

        /// <summary>
        /// The cast truncates. With a 300-second lifetime the divisor is 300000, so a ToUnixTime
        /// value of 650000 maps to slot 2, and FromSlot(2) passes 600000 back, the start of that
        /// slot.
        /// </summary>
        protected virtual int ToSlot(DateTime time) => (int)(DateTimeExtensions.ToUnixTime(time) / (1000 * EntryLifetime.TotalSeconds));
        protected virtual DateTime FromSlot(int slot) => DateTimeExtensions.FromUnixTime(slot * (long)EntryLifetime.TotalSeconds * 1000L);

        /// <summary>
        /// Filters to the half-open window [from, to), although callers include the slot of to.
        /// Buckets whose fetch returned nothing keep null Items and add nothing. The capacity is
        /// only a sizing hint.
        /// </summary>
        List<T> Collect(List<Bucket> source, DateTime from, DateTime to, int capacity)
        {
            var result = new List<T>(capacity);
            foreach (var bucket in source)
            {
                if (bucket.Items != null)
                    result.AddRange(bucket.Items.Where(item => TimestampSelector(item) >= from && TimestampSelector(item) < to));
            }
            return result;
        }


        public async Task<List<T>> GetRangeAsync(DateTime from, DateTime to, CancellationToken cancellationToken)
        {
            if (TimestampSelector == null)
                throw new Exception("L1");
            if (Fetcher == null)
                throw new Exception("L2");
            // An inverted range returns empty without locking or fetching.
            if (to < from)
                return new List<T>();        
            var firstSlot = ToSlot(from);
            var lastSlot = ToSlot(to);
            if (lastSlot - firstSlot > 500000)
                throw new InvalidOperationException("Range is " + (lastSlot - firstSlot) + ", and too big (from " + from + " to " + to);
            // The span runs from the first to the last missing slot. Existing slots in between are
            // fetched again, but their records are not added, as the Pending check below ensures.
            var missingFirst = -1;
            var missingLast = -1; // both inclusive
            var total = 0;
            var touched = new List<Bucket>(lastSlot - firstSlot + 1);
            var created = new List<Bucket>();
            var pending = new List<TaskCompletionSource<bool>>();
            TaskCompletionSource<bool> completion = null;
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60), cancellationToken) == false)
                throw new Exception("L3");
            try
            {
                for (var slot = firstSlot; slot <= lastSlot; slot++)
                {
                    if (buckets.TryGetValue(slot, out var existing))
                    {
                        existing.LastAccess = DateTime.UtcNow;
                        touched.Add(existing);
                        total += existing.Items?.Count ?? 0;
                        if (existing.Pending != null)
                            pending.Add(existing.Pending);
                        continue;
                    }
                    // One completion is shared by every bucket this call creates, so waiters on
                    // any of them resume together.
                    if (completion == null)
                        completion = new TaskCompletionSource<bool>();
                    if (missingFirst < 0)
                        missingFirst = slot;
                    missingLast = slot;
                    var bucket = new Bucket() { LastAccess = DateTime.UtcNow, Pending = completion };
                    buckets[slot] = bucket;
                    created.Add(bucket);
                    touched.Add(bucket);
                }
            }
            finally
            {
                // Releasing before the fetch lets other callers see the placeholders and wait on
                // them instead of fetching the same slots.
                gate.Release();
            }
            try
            {
                if (missingFirst >= 0)
                {
                    if (missingFirst == firstSlot && missingLast == lastSlot)
                        Interlocked.Increment(ref FullMissCount);
                    else
                        Interlocked.Increment(ref PartialMissCount);
                    // The window covers whole slots. For missing slots 3 to 5 it runs from
                    // FromSlot(3) to FromSlot(6).
                    var fetched = await Fetcher(FromSlot(missingFirst), FromSlot(missingLast + 1), cancellationToken);
                    if (await gate.WaitAsync(TimeSpan.FromSeconds(60), cancellationToken) == false)
                        throw new Exception("L3");
                    try
                    {
                        var currentSlot = -1;
                        Bucket current = null;
                        foreach (var record in fetched)
                        {
                            var slot = ToSlot(TimestampSelector(record));
                            // Consecutive records in the same slot reuse the last lookup.
                            if (current == null || currentSlot != slot)
                            {
                                currentSlot = slot;
                                // The slot may be absent because it lies outside the claimed slots
                                // or was removed meanwhile by RemoveRangeAsync, ClearAsync or a
                                // rollback. Such records are logged and dropped. The failed lookup
                                // leaves current null, so the next record checks again.
                                if (!buckets.TryGetValue(slot, out current))
                                {
                                    Log?.Invoke("unused_record_from_source: {0}, {1}, {2}, {3}", new object[] { TimestampSelector(record), FromSlot(missingFirst), FromSlot(missingLast), record });
                                    continue;
                                }
                                if (current.Items == null)
                                    current.Items = new List<T>();
                            }
                            // Only buckets created by this call carry this completion, so already
                            // loaded or foreign-pending buckets inside the span get no duplicate
                            // records.
                            if (current.Pending == completion)
                                current.Items.Add(record);
                        }
                        completion?.SetResult(true);
                    }
                    finally
                    {
                        gate.Release();
                    }
                }
                else
                {
                    Interlocked.Increment(ref HitCount);
                }

                if (await gate.WaitAsync(TimeSpan.FromSeconds(60), cancellationToken) == false)
                    throw new Exception("L3");
                try
                {
                    // Clearing Pending makes these buckets readable by GetAllAsync, GetNextAsync
                    // and GetPreviousAsync, and evictable.
                    foreach (var bucket in created)
                        bucket.Pending = null;
                }
                finally
                {
                    gate.Release();
                }
            }
            catch (Exception)
            {
                // No cancellation token is passed, so rollback still runs when the failure was a
                // cancellation. Every slot in the missing span is removed so later calls reload
                // it, waiters get false, and the exception is rethrown.
                if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                    throw new Exception("L3");
                try
                {
                    for (var slot = missingFirst; slot <= missingLast; slot++)
                        buckets.Remove(slot);
                    completion?.TrySetResult(false);
                }
                finally
                {
                    gate.Release();
                }
                throw;
            }
            finally
            {
                // Guarantees waiters are released with false even when the rollback itself throws.
                if (completion != null && completion.Task.IsCompleted == false)
                    completion.SetResult(false);
            }
            var allSucceeded = true;
            if (pending.Count > 0)
            {
                // Many buckets share one completion, so the set removes duplicate tasks.
                var tasks = pending.Select(source => source.Task).ToImmutableHashSet();
                var results = await Task.WhenAll(tasks.Where(task => task != null));
                allSucceeded = results.All(result => result);
            }
            // A false result means another caller's fetch failed and its slots were removed.
            // Calling this method again reloads them, with no limit on retries.
            if (allSucceeded == false)
            {
                Log?.Invoke("fetch_rescue: {0}, {1}", new object[] { from, to });
                return await GetRangeAsync(from, to, cancellationToken);
            }
            return Collect(touched, from, to, total);

        }

        public async Task<List<T>> GetPreviousAsync(DateTime before, int count, DateTime end, CancellationToken cancellationToken)
        {
            // Here before is exclusive. Subtracting one tick keeps a before that falls exactly on
            // a slot start from scanning the slot that begins there.
            var firstSlot = ToSlot(before.AddTicks(-1));
            var lastSlot = ToSlot(end);
            var result = new List<T>();
            var complete = true;
            // Walks slots backwards and takes the lock once per slot, so other callers can run
            // between slots.
            for (var slot = firstSlot; slot >= lastSlot; slot--)
            {
                if (await gate.WaitAsync(TimeSpan.FromSeconds(60), cancellationToken) == false)
                    throw new Exception("L3");
                try
                {
                    if (buckets.TryGetValue(slot, out var bucket))
                    {
                        if (bucket.Pending != null)
                        {
                            complete = false;
                            break;
                        }
                        bucket.LastAccess = DateTime.UtcNow;
                        // Reverse, Take, Reverse keeps the last still-needed items in list order.
                        // For items a, b, c, d with two needed, it yields c, d, which go in front
                        // of the items found in later slots.
                        var items = bucket.Items?.Where(item => TimestampSelector(item) < before).Reverse().Take(count - result.Count).Reverse().ToList();
                        if ((items?.Count ?? 0) > 0)
                            result.InsertRange(0, items);
                        if (result.Count >= count)
                            return result;
                    }
                    else
                    {
                        // A missing or pending slot ends the walk and switches to a full load.
                        complete = false;
                        break;
                    }
                }
                finally
                {
                    gate.Release();
                }
            }

            // Reaching this point complete means every slot was present and settled, so the result
            // may hold fewer than count items.
            if (complete == true)
                return result;

            // The fallback loads the whole window and keeps its last count records.
            var fetched = await GetRangeAsync(end, before.AddTicks(-1), cancellationToken);
            if (fetched.Count > count)
                return fetched.Skip(fetched.Count - count).Take(count).ToList();
            return fetched;
        }

        /// <summary>
        /// Pending buckets are skipped. CountAsync counts them too, so the two totals can differ
        /// while a fetch is settling.
        /// </summary>
        public async Task<List<T>> GetAllAsync()
        {
            var result = new List<T>();
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                throw new Exception("L3");
            try
            {
                foreach (var entry in buckets)
                {
                    if (entry.Value.Pending == null && entry.Value.Items != null)
                        result.AddRange(entry.Value.Items);
                }
            }
            finally
            {
                gate.Release();
            }
            return result;
        }

        public async Task<long> CountAsync()
        {
            long total = 0;
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                throw new Exception("L3");
            try
            {
                foreach (var entry in buckets)
                    total += entry.Value.Items?.Count ?? 0;
            }
            finally
            {
                gate.Release();
            }
            return total;
        }

        public async Task<List<T>> GetNextAsync(DateTime from, int count, DateTime to, CancellationToken cancellationToken)
        {
            var firstSlot = ToSlot(from);
            var lastSlot = ToSlot(to);
            var result = new List<T>();
            var complete = true;
            for (var slot = firstSlot; slot <= lastSlot; slot++)
            {
                // This wait takes no cancellation token, unlike the fallback call.
                if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                    throw new Exception("L3");
                try
                {
                    if (buckets.TryGetValue(slot, out var bucket))
                    {
                        if (bucket.Pending == null)
                        {
                            bucket.LastAccess = DateTime.UtcNow;
                            // Takes the first remaining-count items at or after from, then
                            // continues in the next slot until count is reached.
                            var items = bucket.Items?.Where(item => TimestampSelector(item) >= from).Take(count - result.Count).ToList();
                            if ((items?.Count ?? 0) > 0)
                                result.AddRange(items);
                            if (result.Count >= count)
                                return result;
                            continue;
                        }
                        complete = false;
                        break;
                    }
                    complete = false;
                    break;
                }
                finally
                {
                    gate.Release();
                }
            }
            if (complete == true)
                return result;
            var fetched = await GetRangeAsync(from, to, cancellationToken);
            if (fetched.Count > count)
                return fetched.Take(count).ToList();
            return fetched;
        }

        /// <summary>
        /// Returns the number of records removed, not buckets. Pending buckets are kept so an
        /// in-flight fetch still has somewhere to file its records.
        /// </summary>
        public async Task<int> EvictExpiredAsync(DateTime expiredBefore)
        {
            var removed = 0;
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                throw new Exception("L3");
            try
            {
                var expired = buckets.Where(entry => entry.Value.Pending == null && entry.Value.LastAccess < expiredBefore).Select(entry => entry.Key).ToList();
                foreach (var slot in expired)
                {
                    if (buckets.TryGetValue(slot, out var bucket))
                        removed += bucket.Items?.Count ?? 0;
                    buckets.Remove(slot);
                }
            }
            finally
            {
                gate.Release();
            }
            return removed;
        }

        /// <summary>
        /// Pending slots are removed as well. Their fetch then logs its records as unused, and its
        /// waiters are still released.
        /// </summary>
        public async Task RemoveRangeAsync(DateTime start, DateTime end)
        {
            var firstSlot = ToSlot(start);
            var lastSlot = ToSlot(end);
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                throw new Exception("L3");
            try
            {
                for (var slot = firstSlot; slot <= lastSlot; slot++)
                    buckets.Remove(slot);
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Also drops pending buckets, with the same effect on in-flight fetches as
        /// RemoveRangeAsync.
        /// </summary>
        public async Task ClearAsync()
        {
            if (await gate.WaitAsync(TimeSpan.FromSeconds(60)) == false)
                throw new Exception("L3");
            try
            {
                buckets.Clear();
            }
            finally
            {
                gate.Release();
            }
        }
    }

}
