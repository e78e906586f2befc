/*
 * Defines the contracts the networking layer works through: a session service that opens or
 * creates collectors, each returned as an ICollectorOptions, and squad and alert stores reached
 * from that service's Diagnostics and Options properties. Collector reads and writes mostly take a
 * Profiler and Hosts together, and collectors raise async events for progress, updates and found
 * samples. Delegates carry callbacks for batches, packets, errors and scheduling, and NativeBuffer
 * lays out raw memory for unmanaged interop. Only declarations appear, so all behavior comes from
 * implementers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Collector;
using DataCollection;
using Sessions;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using MagHubShared.SessionSyncState;
using HostEntry = Collector.HostEntry;

namespace App.Networking {
  /// <summary>
  /// With several subscribers, invoking this delegate directly yields only the last handler's Task.
  /// Awaiting that result therefore does not wait for the other handlers.
  /// </summary>
  public delegate Task AsyncListHandler(List<string> items);

  /// <summary>
  /// Squads are addressed by an int database id for deletes and session lists, but by a string in
  /// GetSquadAsync. Sessions are addressed by int DbID for deletes and by string session id for
  /// state changes and entry cleanup.
  /// </summary>
  public interface ISquadService {
    Task<ISquad[]> GetSquadsAsync();
    Task DeleteSquadAsync(int squadDbId);
    Task SaveSquadAsync(ISquad squad);
    Task<ISquad> GetSquadAsync(string id);
    Task<ISquadSession[]> GetSquadSessionsAsync(int squadDbId);
    Task SaveSquadSessionAsync(ISquadSession session);
    Task DeleteSquadSessionAsync(int dbId);
    Task SetSessionStateAsync(string sessionId, int runningState);
    Task SaveSummaryAsync(ISquadSummary summary);
    Task SaveSummaryEntryAsync(ISquadSummaryEntry entry);
    Task DeleteSummaryAsync(int dbId);
    Task DeleteSummaryEntryAsync(int dbId);
    /// <summary>
    /// Picks one summary entry by summary, session and host together, whereas
    /// DeleteSummaryEntryAsync takes the entry's own database id.
    /// </summary>
    Task RemoveSummaryEntryAsync(int summaryDbId, string sessionId, int hostId);
    Task<ISquadSummary[]> GetSummariesAsync(int squadDbId);
    Task DeleteSessionEntriesAsync(string sessionId);
  }

  /// <summary>
  /// Reports a batch as separate succeeded and failed id sequences, a count and an array of
  /// collected exceptions.
  /// </summary>
  public delegate Task BatchFailureHandler(IEnumerable<long> succeeded, IEnumerable<long> failed, int count, Exception[] errors);

  public delegate Task<ImmutableList<RouteEntry>> ItemsProvider();

  public interface IHistoryReader {
    long Count { get; }
    Task<List<RecordBase>> ReadRangeAsync(long id, DateTime start, DateTime end, CancellationToken token);
    Task CloseAsync();
  }

  public delegate void PacketHandler(PacketInformation packet);

  public delegate void ErrorReportHandler(Exception exception, string message, bool silent = false);

  public delegate void GeneratorHandler(IPacketGenerator generator, string name);

  public delegate IMetaStuff MetaStuffFactory(PacketGenInfo info, IPacketGeneratorSettings settings);

  /// <summary>
  /// Receives an interval, an immediate-run flag and a time value; returning Task lets the caller
  /// await each scheduled run.
  /// </summary>
  public delegate Task ScheduledHandler(TimeSpan interval, bool immediate, DateTime time);

  /// <summary>
  /// The pointer fields make this struct usable only in an unsafe context. It carries addresses, a
  /// length, a header count, a handle and status integers with no logic, so the code that fills it
  /// decides how long the memory behind BufferPointer and HeaderPointer stays valid.
  /// </summary>
  public unsafe struct NativeBuffer {
    public void* BufferPointer;
    public uint BufferLength;
    public BufferHeader* HeaderPointer;
    public int HeaderCount;
    public IntPtr Handle;
    public int Flags;
    public int Status;
  }

  public enum EnableState {
    Disabled = 0,
    Enabled = 1,
  }

  public delegate void ItemHandler(ListItem item);

  public interface IItemListSource {
    IList<SourceEntry> GetItems();
  }

  public interface IAddressResolver : IDisposable {
    Task<string[]> ResolveAsync(IPAddress address, bool forceRefresh);
  }

  public interface ISessionService : IDisposable {
    Task<ICollectorOptions> OpenSession(string sessionId, bool readOnly);
    /// <summary>
    /// Every parameter after name is optional. Omitted ones become empty title and source, zero
    /// start and end ticks, Local mode, not pinned, not read-only and owner id 0.
    /// </summary>
    Task<ICollectorOptions> CreateSession(string sessionId, string name, string title = "", string source = "", long startTicks = 0L, long endTicks = 0L, CollectorMode mode = CollectorMode.Local, bool pinned = false, bool readOnly = false, long ownerId = 0L);
    Task<ISessionSnapshot[]> ListAllSnapshots();
    Task<long> GetSessionSize(string sessionId, CancellationToken token = default(CancellationToken));
    Task SaveSyncState(ISessionSyncState state);
    Task<ISessionSnapshot[]> ListSnapshots(string sessionId);
    Task<bool> HasActiveSession();
    Task SetRetentionDays(int days);
    Task<string> FindSessionFile(string sessionId);
    event MessageHandler Opened;
    event MessageHandler Closed;
    event AsyncListHandler Changed;
    Task<string[]> GetSessionNames();
    void SetOnline(bool online);
    Task<string> GetSessionLabel(string sessionId);
    Task<DateTimeRange> GetDateRange(string sessionId);
    /// <summary>
    /// Options exposes the alert store and Diagnostics the squad store, both reached through the
    /// session service.
    /// </summary>
    IAlertService Options { get; }
    ISquadService Diagnostics { get; }
    Task<byte[]> ExportArchive();
    Task<SessionInfo> LoadSessionInfo(string sessionId);
    Task DeleteSession(string sessionId);
    Task<ISessionSnapshot> GetSnapshot(string sessionId);
    Task MarkSynced(IEnumerable<string> sessionIds, string target);
  }

  public interface IAlertService {
    Task<AlertComponentConfigBundle> SaveBundleAsync(AlertComponentConfigBundle bundle);
    Task SaveHostMaskBindingAsync(HostMaskAlertBinding binding);
    Task SaveSessionHostBindingAsync(SessionHostAlertBinding binding);
    Task SaveAlertAsync(AlertConfig alert);
    Task SaveConditionAsync(AlertConditionConfig condition);
    Task SaveActionAsync(AlertActionConfig action);
    Task DeleteHostMaskBindingAsync(string id);
    Task DeleteSessionHostBindingAsync(string id);
    Task DeleteAlertAsync(string id);
    Task DeleteConditionAsync(string id);
    Task DeleteActionAsync(string id);
    Task<AlertConfigCollections> LoadAllAsync();
    /// <summary>
    /// maxEntries travels with each added entry, so the caller chooses the log cap on every call.
    /// </summary>
    Task AddLogEntryAsync(AlertLogEntry entry, int maxEntries);
    Task<IEnumerable<AlertLogEntry>> GetLogEntriesAsync();
    /// <summary>
    /// The two overloads import the same collections, scoped either to one session id or to a set
    /// of host ids.
    /// </summary>
    Task ImportAsync(AlertConfigCollections collections, string sessionId);
    Task ImportAsync(AlertConfigCollections collections, IEnumerable<int> hostIds);
    Task<IEnumerable<SessionHostAlertBinding>> GetSessionHostBindingsAsync(int hostId);
  }

  public delegate void ActionHandler();

  public partial interface ICollectorOptions {
    event BatchFailureHandler Progressed;
    ItemsProvider Owner { get; set; }
    long Index { get; }
    string Name { get; set; }
    long Id { get; set; }
    string Title { get; set; }
    long Size { get; set; }
    string Key { get; set; }
    CollectorMode Mode { get; set; }
    SessionPersistenceMode Persistence { get; }
    event Func<Task> Updated;
    /// <summary>
    /// ItemFound hands each Sample to an async handler. As with Updated, a direct invocation with
    /// several handlers returns only the last Task.
    /// </summary>
    event Func<Sample, Task> ItemFound;
    Task ApplyPersistence(SessionPersistenceMode mode);
    /// <summary>
    /// strict is true when omitted.
    /// </summary>
    Task<bool> VerifyScan(Profiler profiler, Hosts hosts, bool strict = true);
    DynamicDnsMode DynamicDns { get; }
    Task ApplyDynamicDns(DynamicDnsMode mode);
    Task ApplyPinned(bool pinned);
    bool Pinned { get; }
    int Priority { get; }
    string Source { get; set; }
    Task ReportProgress(Profiler profiler, Hosts hosts, ProgressInfo progress);
    void Reset();
    Task ReportRecord(RouteEntry entry, Profiler profiler, Hosts hosts);
    Task ReportStatus(HostEntry entry, Profiler profiler, Hosts hosts);
    Task QueueItem(Sample sample, Profiler profiler, Hosts hosts, long sequence);
    Task RecordItem(Sample sample, Profiler profiler, Hosts hosts);
    Task LoadAt(long position);
    /// <summary>
    /// Selects samples between two long positions with a row limit and a token; ReadSamplesInRange
    /// selects by DateTime instead.
    /// </summary>
    Task<Sample[]> ReadSamples(Profiler profiler, Hosts hosts, long from, long to, int limit, CancellationToken token);
    Task<List<Sample>> ReadSamplesInRange(Profiler profiler, Hosts hosts, DateTime start, DateTime end, CancellationToken token);
    /// <summary>
    /// includeAll defaults to false and the token to none, so callers may pass only profiler, hosts
    /// and entries.
    /// </summary>
    Task<DateTimeRange> ComputeRange(Profiler profiler, Hosts hosts, List<RouteEntry> entries, bool includeAll = false, CancellationToken token = default(CancellationToken));
    Task<RouteEntry> FindRecord(Profiler profiler, Hosts hosts, long id);
    Task<IReadOnlyList<RouteEntry>> ReadRecordPage(Profiler profiler, Hosts hosts, long from, int count, CancellationToken token = default(CancellationToken));
    Task<List<RouteEntry>> ReadLatestRecords(Profiler profiler, Hosts hosts, int count);
    Task ScanRange(Profiler profiler, Hosts hosts, DateTime start, DateTime end, int step, int limit, CancellationToken token);
    Task AttachHost(Hosts hosts);
    Task<RouteEntry> ReadRecord(Profiler profiler, Hosts hosts, DateTime time);
    Task ScheduleScan(Profiler profiler, Hosts hosts, DateTime start, DateTime end);
    Task Configure(CommentRecord comment);
    Task SetPriority(int priority);
    Task Refresh();
    Task Resume();
    bool Paused { get; }
    Task ApplyStatus(HostEntry entry);
    DataValidator Controller { get; }
    Task RecordException(long id, ExceptionBundle bundle);
    Task<List<ExceptionBundle>> GetExceptions();
    Task Save();
    Task TrimTo(long size);
    bool ReadOnly { get; }
    Task Rename(string name);
    Task SetRange(string name, long startTicks, long endTicks);
    Task<bool> HasCoverage(Profiler profiler, DateTime start, DateTime end);
    Task<bool> HasItem(Profiler profiler, long id);
    Task<long> CountItems();
  }

  public interface ITraceReader {
    Task<List<RecordBase>> ReadAsync(long sessionId, long hostId, DateTime start, DateTime end, CancellationToken token);
    TimeSpan Interval { get; set; }
  }
}
