using System;
using System.Threading;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// A wake-up signal for a retry loop: <see cref="A(TimeSpan, CancellationToken)"/> waits until the
    /// delay passes or <see cref="A()"/> is called, whichever comes first.
    /// </summary>
    public class RetryDelay
    {
        private readonly object sync = new object();
        private TaskCompletionSource<bool> signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Wakes the waiter now (or the next one, if none waits).</summary>
        public void A()
        {
            lock (sync)
            {
                signal.TrySetResult(true);
            }
        }

        /// <summary>Waits for the delay or a wake-up; true when woken.</summary>
        public async Task<bool> A(TimeSpan delay, CancellationToken cancellationToken)
        {
            Task woken;
            lock (sync)
            {
                woken = signal.Task;
            }
            Task finished = await Task.WhenAny(woken, Task.Delay(delay, cancellationToken));
            cancellationToken.ThrowIfCancellationRequested();
            lock (sync)
            {
                if (signal.Task.IsCompleted)
                    signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            return finished == woken;
        }
    }
}
