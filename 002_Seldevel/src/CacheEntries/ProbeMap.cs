using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CacheEntries
{
    /// <summary>
    /// A map kept sorted by key in two parallel arrays (keys, values), with binary search,
    /// index ranges and a change notification. SampleSeries builds on it (samples by time).
    /// </summary>
    public partial class ProbeMap<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        protected K[] keys = new K[0];
        protected V[] values = new V[0];
        protected int size;
        protected int version;
        private readonly IComparer<K> comparer = Comparer<K>.Default;
        private Action<object, NotifyCollectionChangedAction> collectionChanged;

        public int Count
        {
            get { return size; }
        }

        public IList<K> Keys
        {
            get { return new ArraySegment<K>(keys, 0, size); }
        }

        public IList<V> Values
        {
            get { return new ArraySegment<V>(values, 0, size); }
        }

        public V this[K key]
        {
            get
            {
                int index = BinarySearch(key);
                if (index < 0)
                {
                    throw new KeyNotFoundException();
                }
                return values[index];
            }
            set
            {
                int index = BinarySearch(key);
                if (index >= 0)
                {
                    values[index] = value;
                    version++;
                    OnCollectionChanged(NotifyCollectionChangedAction.Replace);
                    return;
                }
                InsertAt(~index, key, value);
            }
        }

        public void AddCollectionChanged(Action<object, NotifyCollectionChangedAction> handler)
        {
            collectionChanged += handler;
        }

        public void RemoveCollectionChanged(Action<object, NotifyCollectionChangedAction> handler)
        {
            collectionChanged -= handler;
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            collectionChanged?.Invoke(this, action);
        }

        /// <summary>Index of the key, or the bitwise complement of the index where it would go.</summary>
        public int BinarySearch(K key) => Array.BinarySearch(keys, 0, size, key, comparer);

        public bool ContainsKey(K key)
        {
            return BinarySearch(key) >= 0;
        }

        public bool TryGetValue(K key, out V value)
        {
            int index = BinarySearch(key);
            if (index >= 0)
            {
                value = values[index];
                return true;
            }
            value = default(V);
            return false;
        }

        public void Add(K key, V value)
        {
            Add(key, value, null);
        }

        /// <summary>Adds in key order; on a key already present calls onCollision (or throws without one).</summary>
        public void Add(K key, V value, Action<K, V> onCollision)
        {
            int index = BinarySearch(key);
            if (index >= 0)
            {
                if (onCollision == null)
                {
                    throw new ArgumentException(nameof(key));
                }
                onCollision(keys[index], values[index]);
                return;
            }
            InsertAt(~index, key, value);
        }

        private void InsertAt(int index, K key, V value)
        {
            if (size == keys.Length)
            {
                int capacity = keys.Length == 0 ? 4 : keys.Length * 2;
                Array.Resize(ref keys, capacity);
                Array.Resize(ref values, capacity);
            }
            if (index < size)
            {
                Array.Copy(keys, index, keys, index + 1, size - index);
                Array.Copy(values, index, values, index + 1, size - index);
            }
            keys[index] = key;
            values[index] = value;
            size++;
            version++;
            OnCollectionChanged(NotifyCollectionChangedAction.Add);
        }

        public bool Remove(K key)
        {
            int index = BinarySearch(key);
            if (index < 0)
            {
                return false;
            }
            RemoveRange(index, 1);
            return true;
        }

        public void RemoveRange(int index, int count)
        {
            if (index < 0 || count < 0 || index + count > size)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            if (count == 0)
            {
                return;
            }
            Array.Copy(keys, index + count, keys, index, size - index - count);
            Array.Copy(values, index + count, values, index, size - index - count);
            Array.Clear(keys, size - count, count);
            Array.Clear(values, size - count, count);
            size -= count;
            version++;
            OnCollectionChanged(NotifyCollectionChangedAction.Remove);
        }

        public IEnumerable<V> GetRange(int index, int count)
        {
            if (index < 0 || count < 0 || index + count > size)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            V[] range = new V[count];
            Array.Copy(values, index, range, 0, count);
            return range;
        }

        public void Clear()
        {
            keys = new K[0];
            values = new V[0];
            size = 0;
            version++;
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>The values in key order (the obfuscated name of Values).</summary>
        public IList<V> c()
        {
            return Values;
        }

        /// <summary>Removes count entries from index (the obfuscated name of RemoveRange).</summary>
        public void A(int index, int count)
        {
            RemoveRange(index, count);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            int expected = version;
            for (int i = 0; i < size; i++)
            {
                if (expected != version)
                {
                    throw new InvalidOperationException();
                }
                yield return new KeyValuePair<K, V>(keys[i], values[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Method forms of the ProbeMap properties that callers use.</summary>
    public static class ProbeMapNames
    {
        public static IList<K> Keys<K, V>(this ProbeMap<K, V> map)
        {
            return map.Keys;
        }

        public static IList<V> Values<K, V>(this ProbeMap<K, V> map)
        {
            return map.Values;
        }
    }
}
