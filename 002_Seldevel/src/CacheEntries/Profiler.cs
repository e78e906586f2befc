/*
 * Serializes work across async flows with a single-slot semaphore that the owning task scope may
 * re-enter. It keeps a stack of held entries with start timestamps and per-scope trace messages
 * for diagnostics, and it also tracks a time range and option and sample containers. EnterAsync
 * makes sure the caller has a scope. It then either pushes an entry when that scope already owns
 * the lock, or waits through TryEnterAsync with the default one-minute timeout. Each successful
 * enter pairs with one ExitScope, which releases the semaphore only when the stack empties. Slow
 * waits and long holds are reported through the shared static log handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using Collector;
using Errors;

namespace CacheEntries
{
    public partial class Profiler
    {
        /// <summary>
        /// Multicast handler shared by every Profiler; it is changed only through the
        /// compare-exchange loops below, so concurrent adds and removes are not lost.
        /// </summary>
        private static LogHandler logHandler;
        /// <summary>
        /// Count of one allows a single owner at a time; nested enters by the owner skip it, so it
        /// is released once, on the outermost exit.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private readonly TimeSpan defaultTimeout = TimeSpan.FromMinutes(1);
        private readonly TimeSpan defaultWarnAfter = TimeSpan.FromMilliseconds(100);
        private readonly TimeSpan slowThreshold = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Entries held by the current owner, newest last, guarded by syncRoot; a non-empty list
        /// means the semaphore is taken.
        /// </summary>
        private readonly List<(string Name, object[] Args, long Started, long TaskId)> heldLocks = new List<(string, object[], long, long)>();
        private object syncRoot = new object();
        /// <summary>
        /// AsyncLocal gives each async flow its own TaskScope: a value set in a caller flows into
        /// tasks it starts, but values set inside those tasks do not flow back.
        /// </summary>
        private readonly AsyncLocal<TaskScope> currentScope = new AsyncLocal<TaskScope>();
        /// <summary>
        /// Trace messages keyed by scope id, filled by RecordTrace and dropped on the final exit or
        /// by RemoveTrace.
        /// </summary>
        private ConcurrentDictionary<long, TraceLog> traceLogs = new ConcurrentDictionary<long, TraceLog>();
        /// <summary>
        /// Scope that last acquired the semaphore; its id is compared with the caller's to decide
        /// re-entry.
        /// </summary>
        private TaskScope owner;
        private readonly ScopeReleaser releaser;
        private CollectorService service;
        /// <summary>
        /// Sentinels for an empty range, so the first ExpandRange call lowers the start and raises
        /// the end.
        /// </summary>
        private DateTime startTime = DateTime.MaxValue;
        private DateTime endTime = DateTime.MinValue;
        private ItemRegistry options;
        private SampleSeries timestamps = new SampleSeries();
        private ProbeRegistry registry = new ProbeRegistry();

        /// <summary>
        /// Reads the handler, combines, and swaps only if the field still holds what was read; if
        /// another thread changed it meanwhile, the loop retries with the newer value.
        /// </summary>
        public static void AddLogHandler(LogHandler f)
        {
            var current = logHandler;
            var previous = current;
            do
            {
                previous = current;
                var combined = (LogHandler)Delegate.Combine(previous, f);
                current = Interlocked.CompareExchange(ref logHandler, combined, previous);
            } while (!ReferenceEquals(current, previous));
        }
        /// <summary>
        /// Same retry loop with Delegate.Remove; removing a handler that is not in the chain leaves
        /// it unchanged.
        /// </summary>
        public static void RemoveLogHandler(LogHandler f)
        {
            var current = logHandler;
            var previous = current;
            do
            {
                previous = current;
                var remaining = (LogHandler)Delegate.Remove(previous, f);
                current = Interlocked.CompareExchange(ref logHandler, remaining, previous);
            } while (!ReferenceEquals(current, previous));
        }
        public void EnsureScope()
        {
            if (currentScope.Value == null)
            {
                currentScope.Value = new TaskScope(this);
            }
        }
        /// <summary>
        /// Both paths hand back the same shared releaser object, either at once on re-entry or
        /// after the semaphore wait.
        /// </summary>
        public Task<IDisposable> EnterAsync(string name, params object[] args)
        {
            if (currentScope.Value == null)
            {
                currentScope.Value = new TaskScope(this);
            }

            // Re-entry keeps a scope from waiting on a semaphore it already holds, which would
            // otherwise block until the timeout.
            if (TryReenter(name, args))
            {
                return Task.FromResult((IDisposable)releaser);
            }
            return WaitAndEnterAsync(name, args);
        }
        /// <summary>
        /// Succeeds only when the caller's scope id equals the owner's and entries are still held,
        /// then pushes an entry without touching the semaphore; with no owner, ownerId is null and
        /// the comparison fails.
        /// </summary>
        private bool TryReenter(string name, params object[] args)
        {
            long taskId = currentScope.Value.TaskId;
            long? ownerId = owner?.TaskId;
            if (taskId != ownerId)
            {
                return false;
            }

            lock (syncRoot)
            {
                if (heldLocks.Count == 0)
                {
                    return false;
                }
                heldLocks.Add((name, args, Stopwatch.GetTimestamp(), currentScope.Value.TaskId));
            }
            return true;
        }
        /// <summary>
        /// Lists each held entry with how long it has been held, appends the owner's trace
        /// messages, and gathers all held arguments for the format placeholders. The duration
        /// ticks*100000/(Frequency*100) equals ticks*1000/Frequency in milliseconds: with Frequency
        /// 10,000,000 and 2,500,000 ticks, it gives 250 ms.
        /// </summary>
        private (string Text, object[] Args) DescribeHeldLocks()
        {
            List<object> allArgs = new List<object>();

            lock (syncRoot)
            {
                string text = StringTable.GetString10();
                foreach (var held in heldLocks)
                {
                    string heldName = held.Name;
                    object[] heldArgs = held.Args;
                    long started = held.Started;
                    text += string.Format(StringTable.GetString473(), heldName, (Stopwatch.GetTimestamp() - started) * 100000.0 / (Stopwatch.Frequency * 100));
                    allArgs.AddRange(heldArgs);
                }
                long ownerId = owner?.TaskId ?? -1;
                // Without an owner the id is -1, so the trace lookup is skipped; the log is locked
                // because RecordTrace appends to it under the same lock.
                if (ownerId > 0 && traceLogs.TryGetValue(ownerId, out TraceLog log) && log.Count > 0)
                {
                    lock (log)
                    {
                        text += StringTable.GetString474() + ownerId + StringTable.GetString475();

                        foreach (string line in log)
                        {
                            text += StringTable.GetString476() + line;
                        }
                    }
                }

                return (text, allArgs.ToArray());
            }
        }
        /// <summary>
        /// Throws when the caller has no scope, since ownership is tracked by scope id. Returns
        /// false on timeout, and true after taking the semaphore and pushing the first entry.
        /// </summary>
        public async Task<bool> TryEnterAsync(TimeSpan timeout, TimeSpan warnAfter, string name, params object[] args)
        {
            if (currentScope.Value == null)
            {
                logHandler?.Invoke(StringTable.GetString993() + name, args);
                throw new InvalidOperationException(StringTable.GetString994());
            }

            var stopwatch = Stopwatch.StartNew();
            var waitTask = semaphore.WaitAsync(timeout);

            // The warning race runs only when warnAfter lies strictly between zero and the
            // timeout; with the defaults, 100 ms against one minute, it runs.
            if (warnAfter.TotalMilliseconds > 0 && warnAfter.TotalMilliseconds < timeout.TotalMilliseconds)
            {
                var delayTask = Task.Delay(warnAfter);

                // If the delay wins, a warning is logged but the wait keeps going and is awaited
                // below.
                if (await Task.WhenAny(waitTask, delayTask) == delayTask)
                {
                    List<object> details = System.Linq.Enumerable.ToList(System.Collections.Immutable.ImmutableList.ToImmutableList<object>(args));
                    string message = name + string.Format(StringTable.GetString995(), currentScope.Value.TaskId, service?.HostName() ?? StringTable.GetString482()) + (owner?.TaskId ?? -1L) + StringTable.GetString117();
                    var held = DescribeHeldLocks();
                    if (!string.IsNullOrEmpty(held.Text))
                    {
                        details.AddRange(held.Args);
                        message += held.Text;
                    }
                    logHandler?.Invoke(message, details.ToArray());
                }
            }

            // After acquiring, the stack must be empty; any leftover entries are logged one by one
            // and the call throws.
            if (await waitTask)
            {
                owner = currentScope.Value;

                lock (syncRoot)
                {
                    if (heldLocks.Count > 0)
                    {
                        logHandler?.Invoke(StringTable.GetString996(), new object[] { service?.HostName(), heldLocks.Count });
                        foreach (var held in heldLocks)
                        {
                            string heldName = held.Name;
                            long started = held.Started;
                            logHandler?.Invoke(StringTable.GetString997(), new object[]
                                {
                                heldName, (Stopwatch.GetTimestamp() - started) * 100000.0 / (Stopwatch.Frequency *100)
                                });
                        }
                        throw new InvalidOperationException(StringTable.GetString998() + name + StringTable.GetString999() + service?.HostName());
                    }
                    heldLocks.Add((name, args, Stopwatch.GetTimestamp(), currentScope.Value.TaskId));
                }
                stopwatch.Stop();

                // The measured time covers the whole wait, including the part before any warning.
                if (warnAfter.TotalMilliseconds > 0 && stopwatch.Elapsed.TotalMilliseconds > warnAfter.TotalMilliseconds)
                {
                    logHandler?.Invoke(name + string.Format(StringTable.GetString1000(), (service?.HostName() ?? StringTable.GetString482()), stopwatch.Elapsed.TotalMilliseconds), args);
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Waits with the default one-minute timeout and 100 ms warning; on timeout it throws
        /// LockTimeoutException, with the name as message and the held-entry text stored in Data.
        /// </summary>
        private async Task<IDisposable> WaitAndEnterAsync(string name, params object[] args)
        {
            if (!await TryEnterAsync(defaultTimeout, defaultWarnAfter, name, args))
            {
                string message = name;
                string details = StringTable.GetString10();

                lock (syncRoot)
                {
                    var held = DescribeHeldLocks();
                    if (!string.IsNullOrEmpty(held.Text))
                    {
                        details = held.Text;
                    }
                }

                LockTimeoutException exception;
                if (!string.IsNullOrEmpty(message))
                {
                    exception = new LockTimeoutException(message);
                }
                else
                {
                    exception = new LockTimeoutException();
                }
                if (!string.IsNullOrEmpty(details))
                {
                    exception.Data[StringTable.GetString1001()] = details;
                }
                throw exception;
            }

            return releaser;
        }
        /// <summary>
        /// Pops the newest entry, so exits unwind enters in reverse order, and throws when nothing
        /// is held. Only the exit that empties the stack clears ownership, releases the semaphore
        /// and drops the current scope's trace log; inner exits only report slow holds.
        /// </summary>
        public void ExitScope()
        {
            bool released = false;
            (string Name, object[] Args, long Started, long TaskId)? entry = null;

            lock (syncRoot)
            {
                if (heldLocks.Count > 0)
                {

                    entry = heldLocks[heldLocks.Count - 1];
                    heldLocks.RemoveAt(heldLocks.Count - 1);
                }
                else
                {
                    throw new Exception(StringTable.GetString477());
                }
                released = heldLocks.Count == 0;
            }
            if (entry != null)
            {
                var started = entry.Value.Started;
                long now = Stopwatch.GetTimestamp();
                double elapsed = (now - started) * 100000.0 / (Stopwatch.Frequency *100);

                // A hold longer than slowThreshold (100 ms) is logged with the held-entry text and
                // the owner's trace elapsed time; a 250 ms hold is reported, while an 80 ms hold
                // is not.
                if (elapsed > slowThreshold.TotalMilliseconds)
                {
                    var held = DescribeHeldLocks();
                    if (traceLogs.TryGetValue(owner?.TaskId ?? -1, out TraceLog log))
                    {
                        if (held.Text.Length > 0)
                        {
                            held.Text += StringTable.GetString478();
                        }
                        held.Text += StringTable.GetString479() + log.ElapsedText() + StringTable.GetString73();
                    }

                    if (held.Text.Length > 0)
                    {
                        held.Text += StringTable.GetString478();
                    }
                    held.Text += string.Format(StringTable.GetString480(), elapsed);

                    logHandler?.Invoke(entry?.Name + string.Format(StringTable.GetString481(), owner?.TaskId, service?.HostName() ?? StringTable.GetString482(), elapsed) + held.Text, entry?.Args);
                }
            }
            
            if (!released)
            {
                return;
            }

            if (service != null)
            {
                owner = null;
            }
            // A release beyond the semaphore's count of one raises SemaphoreFullException, which
            // is rethrown with the entry name.
            try
            {
                semaphore.Release();
            }
            catch (SemaphoreFullException ex)
            {
                throw new SemaphoreFullException(StringTable.GetString483() + entry?.Name, ex);
            }

            if (currentScope.Value != null)
            {
                traceLogs.TryRemove(currentScope.Value.TaskId, out TraceLog removed);
            }
        }
        public void RemoveTrace(long f)
        {
            traceLogs.TryRemove(f, out TraceLog g);
        }
        /// <summary>
        /// Caller attributes supply the member, file and line. The first message for a scope starts
        /// its log with no elapsed suffix; later messages get the time since the log was created
        /// and are appended under a lock on the log.
        /// </summary>
        public void RecordTrace(string f, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (currentScope.Value == null)
            {
                currentScope.Value = new TaskScope(this);
            }

            string message = f + string.Format(StringTable.GetString484(), memberName, filePath, lineNumber);
            traceLogs.AddOrUpdate(currentScope.Value.TaskId,
                id => new TraceLog { message },
                (id, log) =>
                {
                    lock (log)
                    {
                        log.Add(message + StringTable.GetString1002() + log.ElapsedText() + StringTable.GetString73());
                        return log;
                    }
                });
        }
        /// <summary>
        /// Only widens the range: from the sentinels, ExpandRange(10:00, 11:00) sets the start to
        /// 10:00 and the end to 11:00, and a later call with (10:30, 10:45) changes nothing.
        /// </summary>
        public void ExpandRange(DateTime f, DateTime g)
        {
            if (f < startTime)
            {
                startTime = f;
            }

            if (g > endTime)
            {
                endTime = g;
            }
        }
        public DateTime StartTime()
        {
            return startTime;
        }
        public DateTime EndTime()
        {
            return endTime;
        }
        public ItemRegistry Options
        {
            get { return options; }
            private set { options = value; }
        }
        public SampleSeries Timestamps
        {
            get { return timestamps; }
            private set { timestamps = value; }
        }

        public ProbeRegistry Registry
        {
            get { return registry; }
            private set { registry = value; }
        }
        public Profiler(CollectorService f)
        {
            service = f;
            Options = new ItemRegistry();
            releaser = new ScopeReleaser(this);
            System.Threading.Monitor.Enter(releaser);
            System.Threading.Monitor.Enter(this);
            // Any change to Timestamps recomputes start and end, replacing bounds set by
            // ExpandRange.
            Timestamps.AddCollectionChanged(OnTimestampsChanged);
        }

        /// <summary>
        /// An empty series restores the sentinels; otherwise the start and end are the first and
        /// last keys in the order Keys() returns them.
        /// </summary>
        private void OnTimestampsChanged(object f, NotifyCollectionChangedAction g)
        {
            if (Timestamps.Count == 0)
            {
                startTime = DateTime.MaxValue;
                endTime = DateTime.MinValue;
            }
            else
            {
                startTime = Timestamps.Keys().FirstOrDefault();
                endTime = Timestamps.Keys().LastOrDefault();
            }
        }
        public void Reset()
        {
            Timestamps.Clear();
            Options.Clear();
        }
        /// <summary>
        /// With the service cleared, later log messages use the fallback host text and ExitScope no
        /// longer resets the owner.
        /// </summary>
        public void Close()
        {
            Reset();
            service = null;
        }
    }
}
