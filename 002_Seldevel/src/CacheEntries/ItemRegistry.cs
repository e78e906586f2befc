/*
 * Keeps a set of RouteEntry objects indexed three ways: in insertion order, by Id, and by HostId
 * when that is positive. Add hands out fresh ids from a counter, while TryAdd keeps the entry's
 * own id and moves the counter past it. The registry subscribes to each entry's ItemChanged event
 * so that a changed id or host re-keys the dictionaries, and it unsubscribes in Unregister and
 * Clear. The items list doubles as the single lock for all three collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CacheEntries
{
    public class ItemRegistry
    {
        /// <summary>
        /// Last id handed out or accepted; the parameterless constructor leaves it at 0, and a
        /// value of -1 makes Add throw while TryAdd then leaves it unchanged.
        /// </summary>
        private long lastId;

        private long NextId()
        {
            // Interlocked.Increment returns the new value, so a registry built with startId 5
            // gives its first added entry Id 6.
            return System.Threading.Interlocked.Increment(ref lastId);
        }

        public long CurrentId
        {
            get { return lastId; }
        }

        private readonly List<RouteEntry> items = new List<RouteEntry>(4);
        private readonly Dictionary<long, RouteEntry> itemsById = new Dictionary<long, RouteEntry>();
        private readonly Dictionary<long, RouteEntry> itemsByHost = new Dictionary<long, RouteEntry>();

        public System.Collections.ObjectModel.ReadOnlyCollection<RouteEntry> Items
        {
            // Wraps the live list rather than a snapshot, so later adds and removals show through
            // this view.
            get { return items.AsReadOnly(); }
        }

        public ItemRegistry(int startId)
        {
            lastId = startId;
        }

        public ItemRegistry()
        {

        }

        /// <summary>
        /// Only moves the counter forward: with lastId 10, AdvanceLastId(7) does nothing, and
        /// AdvanceLastId(12) makes the next Add assign 13.
        /// </summary>
        public void AdvanceLastId(long id)
        {
            lock (items)
            {
                if (lastId < id)
                {
                    lastId = id;
                }
            }
        }

        /// <summary>
        /// Detaches the change handler first, so later changes to a removed entry no longer touch
        /// the indexes; Remove ignores keys that are absent.
        /// </summary>
        public void Unregister(RouteEntry item)
        {
            lock (items)
            {
                item.ItemChanged -= new ItemChangedHandler(this.OnItemChanged);
                items.Remove(item);
                itemsById.Remove(item.Id);
                itemsByHost.Remove(item.HostId);
            }
        }

        /// <summary>
        /// ItemChanged handler that moves the entry to its new keys; Dictionary.Add throws if
        /// another entry already holds the new Id or HostId.
        /// </summary>
        private void OnItemChanged(RouteEntry item, long oldId, long oldHostId)
        {
            if (item.Id != oldId)
            {
                lock (items)
                {
                    itemsById.Remove(oldId);
                    itemsById.Add(item.Id, item);
                }
            }
            if (item.HostId != oldHostId)
            {
                lock (items)
                {
                    // Unlike Add and TryAdd, a new HostId of zero or less is still indexed here.
                    itemsByHost.Remove(oldHostId);
                    itemsByHost.Add(item.HostId, item);
                }
            }
        }

        public void Clear()
        {
            lock (items)
            {
                foreach (var item in items)
                {
                    item.ItemChanged -= new ItemChangedHandler(this.OnItemChanged);
                }

                itemsById.Clear();
                items.Clear();
                itemsByHost.Clear();
            }
        }

        public void Add(RouteEntry item)
        {
            // A counter of -1 blocks automatic ids, so only TryAdd with explicit ids works in that
            // state.
            if (lastId == -1)
            {
                throw new Exception(App.Strings.StringTable.GetString510());
            }

            lock (items)
            {
                item.Id = this.NextId();

                items.Add(item);
                itemsById.Add(item.Id, item);

                // Entries without a positive HostId are reachable only through Items and FindById.
                if (item.HostId > 0)
                {
                    itemsByHost.Add(item.HostId, item);
                }

                item.ItemChanged += new ItemChangedHandler(this.OnItemChanged);
            }
        }

        /// <summary>
        /// Registers an entry under its own Id. An entry with the same Id and HostId is replaced
        /// unless it is the very same object; an entry with the same Id but a different HostId
        /// makes the call return false.
        /// </summary>
        public bool TryAdd(RouteEntry item)
        {
            lock (items)
            {
                var existing = this.FindById(item.Id);
                if (existing != null && existing.HostId == item.HostId && existing.Id == item.Id)
                {
                    if (item == existing)
                    {
                        return false;
                    }

                    // Monitor locks are re-entrant, so calling Unregister while already holding
                    // the lock does not block.
                    this.Unregister(existing);

                    existing = null;
                }

                if (existing != null)
                {
                    return false;
                }

                // Raises the counter so later Add calls cannot reuse this id.
                if (lastId != -1 && item.Id > lastId)
                {
                    lastId = item.Id;
                }

                items.Add(item);
                item.ItemChanged += new ItemChangedHandler(this.OnItemChanged);

                itemsById.Add(item.Id, item);

                if (item.HostId > 0)
                {
                    itemsByHost.Add(item.HostId, item);
                }

                return true;
            }
        }

        public RouteEntry FindByHost(long hostId)
        {
            lock (items)
            {
                if (itemsByHost.TryGetValue(hostId, out var item))
                {
                    return item;
                }
            }

            return null;
        }

        public RouteEntry FindById(long id)
        {
            lock (items)
            {
                if (itemsById.TryGetValue(id, out var item))
                {
                    return item;
                }
            }

            return null;
        }

        public RouteEntry GetOrAdd(RouteEntry candidate, out bool existed)
        {
            lock (items)
            {
                existed = false;
                candidate.IsActive = true;
                // A match is found by a linear scan comparing host sets, not through the
                // dictionaries; the candidate is marked active even when an existing entry is
                // returned instead.
                var match = items.Where(i => i.Hosts.HasSameHosts(candidate.Hosts)).FirstOrDefault();
                if (match != null)
                {
                    existed = true;
                    return match;
                }

                this.Add(candidate);
                return candidate;
            }
        }
    }
}
