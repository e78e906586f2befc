/*
 * Keeps samples in a map sorted by their times, built on ProbeMap's parallel keys and values
 * arrays. Single samples go in through Insert, which shifts colliding times by one tick, or
 * AddMissing, which skips times already present; InsertRange splices a sorted batch into a single
 * gap of the arrays. FindIndex is a binary search used by the range queries: GetRangeIndices
 * returns inclusive index bounds and Window returns the samples in a half-open time span. Bulk
 * changes bump version and raise an Add collection-changed notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CacheEntries
{
    public class SampleSeries : ProbeMap<DateTime, Sample>
    {
        private RouteEntry owner;

        public RouteEntry Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public bool Insert(Sample sample)
        {
            var inserted = true;

            // Collision handler that moves the sample one tick later and retries, mutating
            // sample.Time; a clash at a given time lands on the next free tick, repeating as often
            // as needed, and the method then reports false.
            System.Action<DateTime, Sample> resolveCollision = (existingTime, existing) =>
                    {
                        sample.Time = sample.Time.AddTicks(1);
                        Insert(sample);
                        inserted = false;
                    };
            Add(sample.Time, sample, resolveCollision);
            return inserted;
        }

        /// <summary>
        /// Requires samples sorted by time, with neither the first nor the last time already
        /// present, and both ends falling in the same gap, or an ArgumentException is thrown; an
        /// empty list fails when samples[0] is read.
        /// </summary>
        public void InsertRange(List<Sample> samples)
        {
            var firstIndex = FindIndex(samples[0].Time);
            var lastIndex = FindIndex(samples[samples.Count - 1].Time);
            if (firstIndex > -1)
            {
                throw new ArgumentException(App.Strings.StringTable.GetString515());
            }
            if (lastIndex > -1)
            {
                throw new ArgumentException(App.Strings.StringTable.GetString516());
            }

            if (lastIndex != firstIndex)
            {
                throw new ArgumentException(App.Strings.StringTable.GetString517());
            }

            // FindIndex returned the complement of the insertion point, so ~(-3) gives 2: entries
            // 0 and 1 stay put, the batch fills from 2, and the rest shift right by samples.Count.
            int insertAt = ~firstIndex;

            var newKeys = new DateTime[size + samples.Count];
            var newValues = new Sample[size + samples.Count];


            if (size > 0)
            {
                Array.Copy(keys, 0, newKeys, 0, insertAt);
                Array.Copy(values, 0, newValues, 0, insertAt);
                Array.Copy(keys, insertAt, newKeys, insertAt + samples.Count, size - insertAt);
                Array.Copy(values, insertAt, newValues, insertAt + samples.Count, size - insertAt);
            }

            for (int i = 0; i < samples.Count; i++)
            {
                newKeys[insertAt + i] = samples[i].Time;
                newValues[insertAt + i] = samples[i];
            }

            // Checks the merged arrays for strictly rising keys, catching unsorted or duplicate
            // times inside the batch; the series is left untouched if it throws.
            for (int i = 0; i < newKeys.Length; i++)
            {
                if (i > 0 && newKeys[i] <= newKeys[i - 1])
                {
                    var error = new ArgumentException(App.Strings.StringTable.GetString518());
                    error.Data.Add(App.Strings.StringTable.GetString519(), insertAt);
                    error.Data.Add(App.Strings.StringTable.GetString520(), size);
                    error.Data.Add(App.Strings.StringTable.GetString521(), samples.Count);
                    error.Data.Add(App.Strings.StringTable.GetString522(), string.Format(App.Strings.StringTable.GetString523(), i, newKeys[i], i - 1, newKeys[i - 1]));
                    throw error;
                }
            }

            keys = newKeys;
            values = newValues;
            size = size + samples.Count;
            version += 1;
            OnCollectionChanged(NotifyCollectionChangedAction.Add);
        }

        public void ReplaceAll(List<Sample> samples)
        {
            List<Sample> all = samples.ToList();
            all.AddRange(samples);
            Sample[] sorted = all.OrderBy(s => s.Time).ToArray();
            keys = sorted.Select(s => s.Time).ToArray();
            values = sorted;
            size = sorted.Length;
            version += 1;
            OnCollectionChanged(NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Binary search over the sorted keys that returns the index on an exact match and
        /// otherwise the complement of the insertion point. With keys 1, 3, 5 and time 4, low ends
        /// at 2 and the result is ~2, that is -3.
        /// </summary>
        public int FindIndex(DateTime time)
        {
            int low = 0;
            int high = Count - 1;
            while (low <= high)
            {
                int mid = low + ((high - low) / 2);
                if (time < Keys[mid])
                {
                    high = mid - 1;
                }
                else if (time > Keys[mid])
                {
                    low = mid + 1;
                }
                else
                {
                    return mid;
                }
            }

            return ~low;
        }

        /// <summary>
        /// Returns how many samples were skipped because their exact time already exists; unlike
        /// Insert, no time is shifted.
        /// </summary>
        public int AddMissing(IEnumerable<Sample> samples)
        {
            int skipped = 0;
            foreach (var sample in samples)
            {
                if (!ContainsKey(sample.Time))
                {
                    Add(sample.Time, sample);
                }
                else
                {
                    skipped++;
                }
            }

            return skipped;
        }

        /// <summary>
        /// Gives inclusive bounds of the samples between from and to, or -1 for both when none
        /// qualify. With keys 1, 3, 5, from 2 and to 4 give start 1 and end 2, since the end is the
        /// insertion point of 4 rather than the last key at or before it.
        /// </summary>
        public void GetRangeIndices(DateTime from, DateTime to, out int startIndex, out int endIndex)
        {
            // An empty series or a from past the last key gives a start above the end, so a loop
            // from start to end runs zero times.
            if (Count == 0 || from > Keys[Count - 1])
            {
                startIndex = Count;
                endIndex = Count - 1;
                return;
            }

            startIndex = FindIndex(from);
            endIndex = FindIndex(to);
            if (startIndex < 0)
            {
                startIndex = ~startIndex;
            }

            if (endIndex < 0)
            {
                endIndex = ~endIndex;
            }

            if (startIndex == Count)
            {
                startIndex = 0;
            }

            if (endIndex == Count)
            {
                endIndex = Count - 1;
            }

            // A flagged sample covers the Duration before its Time, and it is dropped from the
            // range when to falls before that span starts; a flagged sample at 10:00 lasting 5
            // minutes is dropped when to is 09:50.
            var last = Values[endIndex];
            if (last.IsFlagged)
            {
                var end = last.Time;
                var start = end - last.Duration;
                if (to < start)
                {
                    endIndex = endIndex - 1;
                }
            }

            if (endIndex < startIndex)
            {
                endIndex = startIndex = -1;
            }
        }

        public SampleSeries()
        {
            Owner = null;
        }

        /// <summary>
        /// Returns samples with from &lt;= time &lt; to; when a key equals from exactly, scanning
        /// starts one position after it, so that sample is not counted.
        /// </summary>
        public IEnumerable<Sample> Window(DateTime from, DateTime to)
        {
            var found = FindIndex(from);
            var index = found >= 0 ? found + 1 : ~found;
            var first = -1;
            var count = 0;
            for (; index < Count; index++)
            {
                var key = Keys[index];
                if (key >= to)
                {
                    break;
                }

                if (key >= from && key < to)
                {
                    if (first == -1)
                    {
                        first = index;
                    }

                    count++;
                }
            }

            // With no sample in the span, an empty range comes from GetRange(0, 0).
            if (first < 0)
            {
                return GetRange(0, 0);
            }
            return GetRange(first, count);
        }
    }
}
