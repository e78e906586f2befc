using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace A
{
    /// <summary>A list shared between the refresh loop and the UI: every operation holds the list's lock.</summary>
    public class SyncList<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly object gate = new object();

        public T Find(Predicate<T> match)
        {
            lock (gate)
            {
                return items.Find(match);
            }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            lock (gate)
            {
                return items.FindAll(match);
            }
        }

        /// <summary>The items matching, or the ones create makes, added under the same lock.</summary>
        public List<T> FindOrAdd(Predicate<T> match, Func<IEnumerable<T>> create)
        {
            lock (gate)
            {
                List<T> found = items.FindAll(match);
                if (found.Count > 0)
                {
                    return found;
                }
                List<T> added = create().ToList();
                items.AddRange(added);
                return added;
            }
        }

        public void Add(T item)
        {
            lock (gate)
            {
                items.Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (gate)
            {
                return items.Remove(item);
            }
        }

        public List<T> Snapshot()
        {
            lock (gate)
            {
                return new List<T>(items);
            }
        }

        /// <summary>Runs read on the list if the lock is free within a short wait; false when it was not.</summary>
        public bool TryRead<R>(Func<List<T>, R> read, out R result)
        {
            if (Monitor.TryEnter(gate, 100))
            {
                try
                {
                    result = read(items);
                    return true;
                }
                finally
                {
                    Monitor.Exit(gate);
                }
            }
            result = default(R);
            return false;
        }

        /// <summary>The largest value over the items, 0 for an empty list; NaN values are skipped.</summary>
        public float MaxOf(Func<T, float> selector)
        {
            lock (gate)
            {
                float max = 0f;
                foreach (T item in items)
                {
                    float value = selector(item);
                    if (!float.IsNaN(value) && value > max)
                    {
                        max = value;
                    }
                }
                return max;
            }
        }

        /// <summary>Sorts stably by comparer; true when the order changed.</summary>
        public bool Sort(IComparer<T> comparer)
        {
            lock (gate)
            {
                List<T> sorted = items.OrderBy(item => item, comparer).ToList();
                bool changed = false;
                for (int i = 0; i < sorted.Count; i++)
                {
                    if (!EqualityComparer<T>.Default.Equals(sorted[i], items[i]))
                    {
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    items.Clear();
                    items.AddRange(sorted);
                }
                return changed;
            }
        }

        public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
