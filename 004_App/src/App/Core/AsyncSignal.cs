/*
 * Implements a manual-reset signal over a TaskCompletionSource, with all access to the current
 * source under one lock. Set completes the current task, so every waiter holding it resumes. Reset
 * swaps in a fresh source only when the old one is completed. WaitAsync hands out whichever task
 * is current.
 */
namespace App.Core
{
    using System.Threading.Tasks;

    /// <summary>
    /// A thread-safe manual reset event that can be asynchronously waited on to discover when the signal has been set.
    /// </summary>
    public class AsyncSignal
    {
        /// <summary>
        /// The task completion source which holds.
        /// </summary>
        private TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        /// <summary>
        /// The sync root.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Sets the event.
        /// </summary>
        public void Set()
        {
            lock (_syncRoot)
            {
                if (!_tcs.Task.IsCompleted)
                {
                    _tcs.TrySetResult(true);
                }
            }
        }

        /// <summary>
        /// Returns a task that can be asynchronously waited on, and which completes when this event is signaled.
        /// </summary>
        /// <returns></returns>
        public Task WaitAsync()
        {
            TaskCompletionSource<bool> tcs;
            lock (_syncRoot)
            {
                // A task returned before Reset stays completed. A task returned while the signal
                // is unset completes on the next Set.
                tcs = _tcs;
            }

            return tcs.Task;
        }

        /// <summary>
        /// Resets the event.
        /// </summary>
        public void Reset()
        {
            lock (_syncRoot)
            {
                // Skipping the swap when the task is not completed keeps existing waiters attached
                // to the source that Set will complete.
                if (_tcs.Task.IsCompleted)
                {
                    _tcs = new TaskCompletionSource<bool>();
                }
            }
        }
    }
}
