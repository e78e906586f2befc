using System.Threading;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Wakes a refresh loop: Set (A) marks work pending, WaitAsync (a) completes once it is set, Reset (B)
    /// clears it before the loop does the work, so a Set during the work wakes the loop again.
    /// </summary>
    public class Signal
    {
        private readonly object gate = new object();
        private TaskCompletionSource<bool> pending = NewSource();

        private static TaskCompletionSource<bool> NewSource() => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Set()
        {
            lock (gate)
            {
                pending.TrySetResult(true);
            }
        }

        public Task WaitAsync()
        {
            lock (gate)
            {
                return pending.Task;
            }
        }

        public async Task WaitAsync(CancellationToken cancellation)
        {
            Task wait = WaitAsync();
            await Task.WhenAny(wait, Task.Delay(Timeout.Infinite, cancellation)).ConfigureAwait(false);
            cancellation.ThrowIfCancellationRequested();
        }

        public void Reset()
        {
            lock (gate)
            {
                if (pending.Task.IsCompleted)
                {
                    pending = NewSource();
                }
            }
        }

        public void A() => Set();

        public Task a() => WaitAsync();

        public void B() => Reset();
    }
}
