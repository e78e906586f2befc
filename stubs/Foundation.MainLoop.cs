// Stand-in for the macOS main run loop (Foundation's NSRunLoop, NSThread, NSTimer; the host, not available here).
// The main thread is the one that first runs the loop (NSApplication.Init/Run, NSRunLoop.Main.Run...).
// Work posted to it (BeginInvokeOnMainThread, InvokeOnMainThread from another thread, scheduled timers)
// waits in a queue and runs, in order, while that thread runs the loop.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
    internal static class MainLoop
    {
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static readonly List<NSTimer> timers = new List<NSTimer>();
        private static Thread mainThread;
        private static bool idleDue;

        // Runs on the main thread when its queue has emptied after some work (AppKit's display cycle).
        internal static event Action Idle;

        // True on the main thread, and on any thread while no thread has become the main one.
        internal static bool IsMainThread
        {
            get
            {
                var main = mainThread;
                return main == null || main == Thread.CurrentThread;
            }
        }

        internal static bool IsBound => mainThread != null;

        // Makes the calling thread the main thread (the first caller wins).
        internal static void Bind()
        {
            lock (gate)
            {
                if (mainThread == null)
                    mainThread = Thread.CurrentThread;
            }
        }

        internal static void Post(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        // Runs the action on the main thread and waits for it; an exception it throws comes back to the caller.
        internal static void Send(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (IsMainThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        internal static void Schedule(NSTimer timer)
        {
            lock (gate)
            {
                if (!timers.Contains(timer))
                    timers.Add(timer);
                Monitor.PulseAll(gate);
            }
        }

        internal static void Unschedule(NSTimer timer)
        {
            lock (gate)
                timers.Remove(timer);
        }

        // Runs queued work and due timers on the calling (main) thread until `stop` says so or the deadline passes.
        // Returns false when it ended at the deadline.
        internal static bool Run(Func<bool> stop, DateTime deadline)
        {
            Bind();
            if (!IsMainThread)
                throw new InvalidOperationException("The main run loop runs on the main thread only.");
            while (true)
            {
                if (stop())
                    return true;
                Action next = null;
                NSTimer due = null;
                lock (gate)
                {
                    var now = DateTime.UtcNow;
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                    }
                    else
                    {
                        var wake = deadline;
                        foreach (var t in timers)
                        {
                            if (t.FireAt <= now)
                            {
                                due = t;
                                break;
                            }
                            if (t.FireAt < wake)
                                wake = t.FireAt;
                        }
                        if (due == null && idleDue)
                        {
                            idleDue = false;
                            var idle = Idle;
                            if (idle != null)
                            {
                                Monitor.Exit(gate);
                                try
                                {
                                    RunGuarded(idle);
                                }
                                finally
                                {
                                    Monitor.Enter(gate);
                                }
                                continue;
                            }
                        }
                        if (due == null)
                        {
                            if (now >= deadline)
                                return false;
                            var wait = wake - now;
                            Monitor.Wait(gate, wait > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait);
                            continue;
                        }
                    }
                }
                if (due != null)
                    RunGuarded(due.FireScheduled);
                else
                    RunGuarded(next);
                idleDue = true;
            }
        }

        // Wakes a waiting loop so it checks its stop condition again.
        internal static void Wake()
        {
            lock (gate)
                Monitor.PulseAll(gate);
        }

        // A callback that throws goes to ObjCRuntime.Runtime.MarshalManagedException's handlers;
        // with none, it ends the loop as it would end the process on the host.
        private static void RunGuarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (ObjCRuntime.Runtime.ReportManagedException(e))
            {
            }
        }
    }

    public class NSThread : NSObject
    {
        [ThreadStatic]
        private static NSThread current;

        public static NSThread Current => current ??= new NSThread();

        public static bool IsMain => MainLoop.IsMainThread;

        public bool IsMainThread => MainLoop.IsMainThread;
    }

    public class NSDate : NSObject
    {
        private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private NSDate(DateTime utc)
        {
            Utc = utc;
        }

        internal DateTime Utc { get; }

        public static NSDate Now => new NSDate(DateTime.UtcNow);

        public static NSDate DistantFuture => new NSDate(DateTime.MaxValue);

        public double SecondsSinceReferenceDate => (Utc - ReferenceDate).TotalSeconds;

        public static NSDate FromTimeIntervalSinceNow(double seconds) => new NSDate(DateTime.UtcNow.AddSeconds(seconds));

        public static explicit operator DateTime(NSDate d) => d.Utc;

        public static explicit operator NSDate(DateTime d) => new NSDate(d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d);
    }

    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();

        public static NSRunLoop Current => Main;

        // Runs the main loop's queue and timers until the date.
        public void RunUntil(NSDate date)
        {
            MainLoop.Run(() => false, date.Utc);
        }

        public void Run()
        {
            MainLoop.Run(() => false, DateTime.MaxValue);
        }
    }

    public class NSTimer : NSObject
    {
        private readonly Action<NSTimer> action;

        private NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action)
        {
            TimeInterval = interval.TotalSeconds;
            Repeats = repeats;
            this.action = action;
            FireAt = DateTime.UtcNow + interval;
            IsValid = true;
        }

        internal DateTime FireAt { get; private set; }

        public double TimeInterval { get; }

        public bool Repeats { get; }

        public bool IsValid { get; private set; }

        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(when, false, action);

        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(TimeSpan.FromSeconds(seconds), false, action);

        public static NSTimer CreateScheduledTimer(double seconds, bool repeats, Action<NSTimer> action) => Schedule(TimeSpan.FromSeconds(seconds), repeats, action);

        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(when, true, action);

        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(TimeSpan.FromSeconds(seconds), true, action);

        private static NSTimer Schedule(TimeSpan when, bool repeats, Action<NSTimer> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            // A repeating timer of no interval fires every 0.1 ms on the host; keep it from spinning.
            if (repeats && when < TimeSpan.FromMilliseconds(0.1))
                when = TimeSpan.FromMilliseconds(0.1);
            var timer = new NSTimer(when, repeats, action);
            MainLoop.Schedule(timer);
            return timer;
        }

        // Fires now (a one-shot timer is then invalid).
        public void Fire()
        {
            if (!IsValid)
                return;
            if (!Repeats)
                Invalidate();
            action(this);
        }

        internal void FireScheduled()
        {
            if (Repeats)
                FireAt = DateTime.UtcNow + TimeSpan.FromSeconds(TimeInterval);
            else
                Invalidate();
            action(this);
        }

        public void Invalidate()
        {
            IsValid = false;
            MainLoop.Unschedule(this);
        }
    }
}
