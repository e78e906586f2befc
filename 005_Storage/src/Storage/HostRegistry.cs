/*
 * Keeps a shared observable list of SqliteDatabase hosts plus selected and target host fields,
 * reachable only through a HostCollection handed out by LoadAsync. Creating that collection awaits
 * a lease from the registry's gate, and the collection holds the lease until it is disposed, so
 * callers should dispose it when done. Every list operation on the collection forwards to the
 * registry's list, so changes made through one collection are seen through every other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Storage
{
    public class HostRegistry
    {
        public Task<HostCollection> LoadAsync() => HostCollection.BeginLoad(this);

        private readonly ObservableCollection<SqliteDatabase> hosts = new ObservableCollection<SqliteDatabase>();
        private SqliteDatabase selectedHost;
        private SqliteDatabase targetHost;
        private readonly A.AsyncGate gate = new A.AsyncGate(Localization.StringTable.GetText8());

        public class HostCollection : IList<SqliteDatabase>, IDisposable
        {
            internal static Task<HostCollection> BeginLoad(HostRegistry registry)
            {
                // Checked before any await, so a disposed gate throws straight to the caller
                // instead of faulting the returned task.
                registry.gate.EnsureNotDisposed();
                return LoadHostsAsync(registry);
            }

            private static async Task<HostCollection> LoadHostsAsync(HostRegistry registry)
            {
                // The lease is stored in the new collection and released only by its Dispose.
                var lease = await registry.gate.LockAsync(default(TimeSpan));
                var collection = new HostCollection() { registry = registry, lease = lease };
                return collection;
            }

            internal ObservableCollection<SqliteDatabase> GetHosts() => registry.hosts;
            internal SqliteDatabase GetSelectedHost() => registry.selectedHost;

            internal void SetSelectedHost(SqliteDatabase host) => registry.selectedHost = host;
            internal SqliteDatabase GetTargetHost() => registry.targetHost;
            internal void SetTargetHost(SqliteDatabase host) => registry.targetHost = host;

            /// <summary>
            /// The disposed flag makes repeated calls release the lease only once. Afterwards
            /// registry is null, so list members and host accessors throw NullReferenceException.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        lease?.Dispose();
                        lease = null;
                        registry = null;
                    }

                    disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            public IEnumerator<SqliteDatabase> GetEnumerator() => GetHosts().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetHosts().GetEnumerator();

            public void Add(SqliteDatabase item) => GetHosts().Add(item);

            public void Clear() => GetHosts().Clear();

            public bool Contains(SqliteDatabase item) => GetHosts().Contains(item);

            public void CopyTo(SqliteDatabase[] array, int arrayIndex) => GetHosts().CopyTo(array, arrayIndex);

            public bool Remove(SqliteDatabase item) => GetHosts().Remove(item);

            public int Count => GetHosts().Count;

            public bool IsReadOnly => false;

            public int IndexOf(SqliteDatabase item) => this.GetHosts().IndexOf(item);

            public void Insert(int index, SqliteDatabase item) => this.GetHosts().Insert(index, item);

            public void RemoveAt(int index) => this.GetHosts().RemoveAt(index);

            public SqliteDatabase this[int index] { get => GetHosts()[index]; set => GetHosts()[index] = value; }

            public void RemoveWhere(Predicate<SqliteDatabase> predicate)
            {
                // Matches are copied to a list first, because removing from the observable list
                // while enumerating it would throw. Each match then removes its first equal
                // occurrence.
                var matches = this.GetHosts().Where(host => predicate(host)).ToList();
                foreach (var match in matches)
                {
                    GetHosts().Remove(match);
                }
            }

            public void Sort(Comparison<SqliteDatabase> comparison)
            {
                throw new NotImplementedException(Localization.StringTable.GetText341());
            }

            private HostRegistry registry;
            private bool disposed;
            private IDisposable lease;
        }
    }
}
