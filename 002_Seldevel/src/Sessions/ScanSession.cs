/*
 * Implements ICollectorOptions as a session object that keeps its identity and metadata (id, name,
 * title, size, key, source, start and end times, status, mode, owner) in plain fields behind
 * getter and setter methods. Nearly every collector operation completes at once with a fixed
 * result: empty lists and arrays, null records, false checks, true verification and zero counts.
 * RecordItem is the only operation that changes its input, stamping the sample with the current
 * clock time. Events are held in fields and reached through Add/Remove pairs, and no method here
 * raises them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;
using Collector;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using HostEntry = Collector.HostEntry;

namespace Sessions
{
    public partial class ScanSession : ICollectorOptions
    {
        private ItemsProvider _owner;
        private long _id;
        private CollectorMode _mode;
        /// <summary>
        /// Subscribed through the parameterless AddItemFound overload; it has no add or remove
        /// method of its own name.
        /// </summary>
        private event Func<Task> RunningChanged;
        public event BatchFailureHandler Progressed;
        private event ActionHandler Completed;
        public event Func<Sample, Task> ItemFound;
        private string _name;
        private string _title;
        private long _size;
        private string _key;
        private string _source;
        private DateTime _startedAt;
        private DateTime _endedAt;
        private HostEntry _status;
        /// <summary>
        /// Starts at -1, and only the private SetIndex can change it, so outside code sees -1 until
        /// this class sets a value.
        /// </summary>
        private long _index = -1L;
        /// <summary>
        /// Declared as the DataValidator base but created as a ScanController, so each session owns
        /// its own controller and PageCache; GetController hands out this same instance every time.
        /// </summary>
        private DataValidator _controller = new ScanController();

        public ItemsProvider GetOwner()
        {
            return _owner;
        }

        public void SetOwner(ItemsProvider value)
        {
            _owner = value;
        }

        public long GetIndex()
        {
            return _index;
        }

        private void SetIndex(long value)
        {
            _index = value;
        }

        public long GetId()
        {
            return _id;
        }

        public void SetId(long value)
        {
            _id = value;
        }

        /// <summary>
        /// Returns PersistLocally regardless of ApplyPersistence, which does not store its
        /// argument.
        /// </summary>
        public SessionPersistenceMode GetPersistence()
        {
            return SessionPersistenceMode.PersistLocally;
        }

        public DynamicDnsMode GetDynamicDns()
        {
            return DynamicDnsMode.Off;
        }

        public bool GetPinned()
        {
            return false;
        }

        /// <summary>
        /// The mode is not recorded, so GetDynamicDns keeps returning Off after this call.
        /// </summary>
        public Task ApplyDynamicDns(DynamicDnsMode mode)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Likewise the flag is not kept, so GetPinned stays false.
        /// </summary>
        public Task ApplyPinned(bool pinned)
        {
            return Task.CompletedTask;
        }

        public CollectorMode GetMode()
        {
            return _mode;
        }

        public void SetMode(CollectorMode value)
        {
            _mode = value;
        }

        /// <summary>
        /// Overload resolution picks this method for a Func&lt;Task&gt; handler and wires it to
        /// RunningChanged, while a Func&lt;Sample, Task&gt; handler goes to ItemFound through the
        /// overload further down.
        /// </summary>
        public void AddItemFound(Func<Task> handler)
        {
            RunningChanged += handler;
        }

        /// <summary>
        /// Removal only takes effect for the same delegate that was added; removing a handler that
        /// was never added leaves the event unchanged.
        /// </summary>
        public void RemoveItemFound(Func<Task> handler)
        {
            RunningChanged -= handler;
        }

        public void AddProgressed(BatchFailureHandler handler)
        {
            Progressed += handler;
        }

        public void RemoveProgressed(BatchFailureHandler handler)
        {
            Progressed -= handler;
        }

        public void AddCompleted(ActionHandler handler)
        {
            Completed += handler;
        }

        public void RemoveCompleted(ActionHandler handler)
        {
            Completed -= handler;
        }

        public void AddItemFound(Func<Sample, Task> handler)
        {
            ItemFound += handler;
        }

        public void RemoveItemFound(Func<Sample, Task> handler)
        {
            ItemFound -= handler;
        }

        public int GetPriority()
        {
            return 0;
        }

        /// <summary>
        /// GetPaused and GetReadOnly both return false, so a caller that waits on either never
        /// waits.
        /// </summary>
        public bool GetPaused()
        {
            return false;
        }

        public Task ReportProgress(Profiler env, Hosts hosts, ProgressInfo pi)
        {
            return Task.CompletedTask;
        }

        public Task ReportRecord(RouteEntry n, Profiler env, Hosts hosts)
        {
            return Task.CompletedTask;
        }

        public Task ReportStatus(HostEntry nameGetter, Profiler env, Hosts hosts)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Overwrites the sample's time with the current UTC ticks from Utils.Clock, replacing any
        /// time the caller set; env and hosts are not read. A null sample throws
        /// NullReferenceException synchronously, before any task is returned.
        /// </summary>
        public Task RecordItem(Sample n, Profiler env, Hosts hosts)
        {
            n.SetTime(Utils.Clock.UtcNow.Ticks);
            return Task.CompletedTask;
        }

        public Task QueueItem(Sample n, Profiler env, Hosts hosts, long cacheDataReferenceTimestampTicks)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always yields a null record, so callers must handle null as the result.
        /// </summary>
        public Task<RouteEntry> FindRecord(Profiler env, Hosts hosts, long abovePortNumberOrNull)
        {
            return Task.FromResult<RouteEntry>(null);
        }

        /// <summary>
        /// Both ends are read from the clock at the call, one after the other, so the range spans
        /// at most the time between those two reads; the record list, the flag and the token are
        /// not consulted.
        /// </summary>
        public Task<DateTimeRange> ComputeRange(Profiler active, Hosts hosts, List<RouteEntry> portAliases, bool requireOnlyHavingRecentValues, CancellationToken ct)
        {
            return Task.FromResult(new DateTimeRange(Utils.Clock.UtcNow, Utils.Clock.UtcNow));
        }

        public Task ScanRange(Profiler active, Hosts hosts, DateTime start, DateTime end, int hours, int intervalSeconds, CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the shared empty array, so a paging loop that stops on an empty page ends after
        /// its first request.
        /// </summary>
        public Task<IReadOnlyList<RouteEntry>> ReadRecordPage(Profiler env, Hosts hosts, long skipAbovePortNumberOrNull, int numEntries, CancellationToken ct = default)
        {
            return Task.FromResult<IReadOnlyList<RouteEntry>>(Array.Empty<RouteEntry>());
        }

        public Task Refresh()
        {
            return Task.CompletedTask;
        }

        public string GetName()
        {
            return _name;
        }

        public void SetName(string value)
        {
            _name = value;
        }

        public string GetTitle()
        {
            return _title;
        }

        public void SetTitle(string value)
        {
            _title = value;
        }

        public long GetSize()
        {
            return _size;
        }

        public void SetSize(long value)
        {
            _size = value;
        }

        public string GetKey()
        {
            return _key;
        }

        public void SetKey(string value)
        {
            _key = value;
        }

        public string GetSource()
        {
            return _source;
        }

        public void SetSource(string value)
        {
            _source = value;
        }

        public DateTime GetStartedAt()
        {
            return _startedAt;
        }

        public void SetStartedAt(DateTime value)
        {
            _startedAt = value;
        }

        public DateTime GetEndedAt()
        {
            return _endedAt;
        }

        public void SetEndedAt(DateTime value)
        {
            _endedAt = value;
        }

        public HostEntry GetStatus()
        {
            return _status;
        }

        public void SetStatus(HostEntry value)
        {
            _status = value;
        }

        public Task Resume()
        {
            return Task.CompletedTask;
        }

        public Task Configure(CommentRecord env)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The value is not stored; GetPriority keeps returning 0.
        /// </summary>
        public Task SetPriority(int numSnapshots)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves _status as it is; SetStatus is the method that changes it.
        /// </summary>
        public Task ApplyStatus(HostEntry env)
        {
            return Task.CompletedTask;
        }

        public Task ApplyPersistence(SessionPersistenceMode persistenceMode)
        {
            return Task.CompletedTask;
        }

        public Task ScheduleScan(Profiler env, Hosts hosts, DateTime start, DateTime end)
        {
            return Task.CompletedTask;
        }

        public Task QueueScan(Profiler env, DateTime time, int count)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears nothing: every field keeps its current value.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// Yields null for every time asked, like FindRecord.
        /// </summary>
        public Task<RouteEntry> ReadRecord(Profiler env, Hosts hosts, DateTime time)
        {
            return Task.FromResult<RouteEntry>(null);
        }

        /// <summary>
        /// Each call builds a new empty list, so a caller may add to it without affecting later
        /// calls.
        /// </summary>
        public Task<List<Sample>> ReadSamples(Profiler env, Hosts hosts, DateTime start, DateTime end, CancellationToken ct)
        {
            return Task.FromResult(new List<Sample>());
        }

        public Task<Sample[]> ReadSamplePage(Profiler env, Hosts hosts, long from, long to, int count, CancellationToken ct)
        {
            return Task.FromResult(Array.Empty<Sample>());
        }

        public Task<List<RouteEntry>> ReadRecentRecords(Profiler env, Hosts hosts, int count)
        {
            return Task.FromResult(new List<RouteEntry>());
        }

        public Task AttachHost(Hosts hosts)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports success whatever strict is, while HasCoverage and HasItem below report false, so
        /// a caller combining them sees a verified session with no coverage.
        /// </summary>
        public Task<bool> VerifyScan(Profiler env, Hosts hosts, bool strict = true)
        {
            return Task.FromResult(true);
        }

        public DataValidator GetController()
        {
            return _controller;
        }

        public void Flush()
        {
        }

        /// <summary>
        /// The exception is not kept, so GetExceptions still returns a fresh empty list afterwards.
        /// </summary>
        public Task RecordException(long timestamp, ExceptionBundle ex)
        {
            return Task.CompletedTask;
        }

        public Task<List<ExceptionBundle>> GetExceptions()
        {
            return Task.FromResult(new List<ExceptionBundle>());
        }

        public Task Save()
        {
            return Task.CompletedTask;
        }

        public Task TrimTo(long fromInternalId)
        {
            return Task.CompletedTask;
        }

        public bool GetReadOnly()
        {
            return false;
        }

        /// <summary>
        /// Does not touch _name; SetName is what changes the value GetName returns.
        /// </summary>
        public Task Rename(string name)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves the name, start and end fields unchanged.
        /// </summary>
        public Task SetRange(string name, long from, long to)
        {
            return Task.CompletedTask;
        }

        public Task<bool> HasCoverage(Profiler env, DateTime start, DateTime end)
        {
            return Task.FromResult(false);
        }

        public Task<bool> HasItem(Profiler env, long id)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Reports zero whatever has been passed to RecordItem or QueueItem, since neither keeps
        /// the sample.
        /// </summary>
        public Task<long> CountItems()
        {
            return Task.FromResult(0L);
        }

        /// <summary>
        /// Fields keep their initializers: index -1, a new ScanController, and null or default for
        /// the rest.
        /// </summary>
        public ScanSession()
        {
        }
    }
}
