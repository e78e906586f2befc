using System;
using System.Threading;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Limits how many jobs of a kind run at once (and spaces their starts by a delay): A(job)
    /// waits for a free slot, starts the job and hands back its task; the slot frees when it ends.
    /// </summary>
    public class ScanThrottle : IDisposable
    {
        private readonly SemaphoreSlim slots;
        private readonly TimeSpan delay;

        public ScanThrottle(string name, int maxConcurrent, TimeSpan delay)
        {
            Name = name;
            this.delay = delay;
            slots = new SemaphoreSlim(Math.Max(1, maxConcurrent));
        }

        public string Name { get; }

        public async Task<T> A<T>(Func<T> start) where T : Task
        {
            await slots.WaitAsync().ConfigureAwait(false);
            T job;
            try
            {
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay).ConfigureAwait(false);
                }
                job = start();
            }
            catch
            {
                slots.Release();
                throw;
            }
            _ = job.ContinueWith(_ => FreeSlot(), TaskScheduler.Default);
            return job;
        }

        private void FreeSlot()
        {
            try
            {
                slots.Release();
            }
            catch (ObjectDisposedException)
            {
                // The throttle was closed before the job ended; nothing waits for the slot.
            }
        }

        public void Dispose()
        {
            slots.Dispose();
        }
    }
}
