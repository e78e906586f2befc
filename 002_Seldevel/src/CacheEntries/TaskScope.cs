using System.Threading;

namespace CacheEntries
{
    /// <summary>
    /// One async flow's identity for a Profiler lock: the flow keeps it in an AsyncLocal, so a flow
    /// that already holds the lock can enter again.
    /// </summary>
    public class TaskScope
    {
        private static long lastTaskId;
        private readonly Profiler profiler;

        public TaskScope(Profiler profiler)
        {
            this.profiler = profiler;
            TaskId = Interlocked.Increment(ref lastTaskId);
        }

        public long TaskId { get; }

        public Profiler Profiler
        {
            get { return profiler; }
        }
    }
}
