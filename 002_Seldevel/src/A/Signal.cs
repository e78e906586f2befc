using System.Threading;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// An awaitable flag: Release sets it and wakes the waiter, WaitAsync returns once it is set,
    /// Reset clears it. A release while nobody waits is kept until the next wait.
    /// </summary>
    public class Signal
    {
        private readonly object gate = new object();
        private TaskCompletionSource<bool> source = NewSource();

        private static TaskCompletionSource<bool> NewSource()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public void Release()
        {
            lock (gate)
            {
                source.TrySetResult(true);
            }
        }

        public Task WaitAsync()
        {
            lock (gate)
            {
                return source.Task;
            }
        }

        public Task WaitAsync(CancellationToken cancellationToken)
        {
            return WaitAsync().WaitAsync(cancellationToken);
        }

        public void Reset()
        {
            lock (gate)
            {
                if (source.Task.IsCompleted)
                {
                    source = NewSource();
                }
            }
        }

        public void Set() { Release(); }

        public void A() { Release(); }
        public Task a() { return WaitAsync(); }
        public void B() { Reset(); }
    }
}
