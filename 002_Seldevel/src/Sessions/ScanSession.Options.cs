/*
 * ScanSession's properties and members under the names of App.Networking.ICollectorOptions: each
 * reads or writes through the getter/setter or method of ScanSession that holds it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Sessions
{
    public partial class ScanSession
    {
        /// <summary>Raised when the session's state changed (subscribed through AddItemFound(Func&lt;Task&gt;)).</summary>
        public event Func<Task> Updated
        {
            add => AddItemFound(value);
            remove => RemoveItemFound(value);
        }

        public ItemsProvider Owner { get => GetOwner(); set => SetOwner(value); }

        public long Index => GetIndex();

        public string Name { get => GetName(); set => SetName(value); }

        public long Id { get => GetId(); set => SetId(value); }

        public string Title { get => GetTitle(); set => SetTitle(value); }

        public long Size { get => GetSize(); set => SetSize(value); }

        public string Key { get => GetKey(); set => SetKey(value); }

        public CollectorMode Mode { get => GetMode(); set => SetMode(value); }

        public string Source { get => GetSource(); set => SetSource(value); }

        public SessionPersistenceMode Persistence => GetPersistence();

        public DynamicDnsMode DynamicDns => GetDynamicDns();

        public bool Pinned => GetPinned();

        public int Priority => GetPriority();

        public bool Paused => GetPaused();

        public bool ReadOnly => GetReadOnly();

        public DataValidator Controller => GetController();

        /// <summary>Moves the session to the sample at <paramref name="position"/>.</summary>
        public Task LoadAt(long position)
        {
            SetIndex(position);
            return Task.CompletedTask;
        }

        public Task<Sample[]> ReadSamples(Profiler profiler, Hosts hosts, long from, long to, int limit, CancellationToken token)
        {
            return ReadSamplePage(profiler, hosts, from, to, limit, token);
        }

        public Task<List<Sample>> ReadSamplesInRange(Profiler profiler, Hosts hosts, DateTime start, DateTime end, CancellationToken token)
        {
            return ReadSamples(profiler, hosts, start, end, token);
        }

        public Task<List<RouteEntry>> ReadLatestRecords(Profiler profiler, Hosts hosts, int count)
        {
            return ReadRecentRecords(profiler, hosts, count);
        }
    }
}
