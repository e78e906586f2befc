using System;

namespace CacheEntries
{
    /// <summary>Handed out by Profiler.EnterAsync: disposing it leaves one level of the lock.</summary>
    public class ScopeReleaser : IDisposable
    {
        private readonly Profiler profiler;

        public ScopeReleaser(Profiler profiler)
        {
            this.profiler = profiler;
        }

        public void Dispose()
        {
            profiler.ExitScope();
        }
    }
}
