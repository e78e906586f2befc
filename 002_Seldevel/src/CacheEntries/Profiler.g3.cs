using System;
using System.Threading.Tasks;

namespace CacheEntries
{
    /// <summary>
    /// The names DataCollection's DataCollector uses for the Profiler's lock and data: it opens a scope,
    /// waits for the lock with a timeout, takes the connection (a re-entry of the lock it holds), works on
    /// the samples and routes, and releases the lock.
    /// </summary>
    public partial class Profiler
    {
        public SampleSeries DataLogs
        {
            get { return Timestamps; }
        }

        public ItemRegistry Meters
        {
            get { return Options; }
        }

        public void Cleanup()
        {
            EnsureScope();
        }

        public Task<bool> WaitAsync(TimeSpan timeout, TimeSpan warnAfter, string name, params object[] args)
        {
            return TryEnterAsync(timeout, warnAfter, name, args);
        }

        public Task<IDisposable> GetDbConnectionAsync(string name, params object[] args)
        {
            return EnterAsync(name, args);
        }

        public void Release()
        {
            ExitScope();
        }
    }
}
