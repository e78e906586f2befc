/*
 * Runs queued functions on at most a fixed number of dedicated background threads. Enqueue wraps
 * each function in an unstarted Task, adds it to a blocking collection and signals an event. A
 * long-running dispatcher loop wakes on that event and, under the lock on the slot map, starts a
 * worker for each free slot while work is queued. Each worker runs its first task, then keeps
 * taking tasks from the shared queue until cancellation or an idle timeout, and finally frees its
 * slot. Dispose stops the dispatcher and completes the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace App.Core
{
    /// <summary>
    /// Task queue.
    /// </summary>
    public class ThreadLimitedTaskQueue : IDisposable
    {
        /// <summary>
        /// Thread collection.
        /// </summary>
        private Dictionary<int, System.Threading.Thread> _threads;

        /// <summary>
        /// Queue
        /// </summary>
        private BlockingCollection<Task> _queue;

        /// <summary>
        /// The instance count.
        /// </summary>
        private int _instance;

        /// <summary>
        /// The identifier.
        /// </summary>
        private string _id;

        /// <summary>
        /// The timeout.
        /// </summary>
        private TimeSpan _timeout;

        /// <summary>
        /// The event wait handle.
        /// </summary>
        private AutoResetEvent _eventWaitHandle;

        /// <summary>
        /// The cancellation token.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadLimitedTaskQueue"/> class.
        /// </summary>
        /// <param name="id">The thread pool ID.</param>
        /// <param name="instance">The number of threads at a time.</param>
        /// <param name="timeout">The default timeout, or default for not used.</param>
        public ThreadLimitedTaskQueue(string id, int instance, TimeSpan timeout = default(TimeSpan))
        {
            _timeout = timeout;

            _id = id;
            this._instance = instance;
            _queue = new BlockingCollection<Task>();
            _threads = new Dictionary<int, Thread>();
            _cancellationToken = new CancellationTokenSource();
            _eventWaitHandle = new AutoResetEvent(false);
            // The dispatcher runs on its own long-running task, so the constructor returns at
            // once. No worker starts until the first Enqueue sets the event.
            Task.Factory.StartNew(_Start, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Task pool thread.
        /// </summary>
        private void _Start()
        {
            ThreadUtils.SetCurrentThreadName(_id + Localization.Messages.GetLiteral45());
            var timeout = new AutoResetEvent(false);
            while (!_cancellationToken.IsCancellationRequested)
            {
                _eventWaitHandle.WaitOne();
                // Waits 10 ms on a local event that nothing sets, which gives a fixed pause after
                // each wake-up before workers are started.
                timeout.WaitOne(TimeSpan.FromMilliseconds(10));
                lock (_threads)
                {
                    // For example, with a limit of 2, no workers and 5 queued tasks, slots 1 and 2
                    // are started and the loop stops. The other 3 tasks are taken by those two
                    // workers. Wake-ups of an AutoResetEvent merge, so this inner loop is what
                    // catches up after several Enqueue calls.
                    while (_threads.Count < _instance && _queue.Count > 0)
                    {
                        if (_queue.TryTake(out var task))
                            _Start(task);
                    }
                }
            }
        }

        /// <summary>
        /// Thread channel.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="nextTask">The next task to run.</param>
        private void _Start(int id, Task nextTask)
        {
            ThreadUtils.SetCurrentThreadName(string.Format(Localization.Messages.GetLiteral46(), _id, id));
            // A value of -1 makes TryTake block until an item arrives or adding completes. A 2.5 s
            // timeout becomes 2500 ms, after which an idle worker ends and frees its slot.
            int timeout = -1;
            if (_timeout != default(TimeSpan))
                timeout = (int)_timeout.TotalMilliseconds;
            Task task = nextTask;
            try
            {
                do
                {
                    // Runs the task on this thread. An exception thrown by the function is stored
                    // in the returned Task and is not thrown here.
                    task.RunSynchronously();
                } while (!_cancellationToken.IsCancellationRequested && _queue.TryTake(out task, timeout));
            }
            catch (OperationCanceledException)
            {

            }
            // Removing the slot lets the dispatcher start a new worker with this id the next time
            // it wakes.
            lock (_threads)
            {
                _threads.Remove(id);
            }
        }

        /// <summary>
        /// First-time, launch a thread pool task.
        /// </summary>
        /// <param name="task">The initial task to kick start thread.</param>
        private void _Start(Task task)
        {
            int id = 0;
            System.Threading.Thread thread;
            // The dispatcher already holds the _threads lock, and Monitor locks are re-entrant. So
            // the slot search, the thread start and the Add act as one step, and a fast worker's
            // Remove cannot run before its Add. The lowest free id from 1 to the limit is chosen.
            lock (_threads)
            {
                for (int i = 1; i <= _instance; i++)
                {
                    if (!_threads.ContainsKey(i))
                    {
                        id = i;
                        break;
                    }
                }
            }
            thread = new System.Threading.Thread(() => _Start(id, task))
            {
                IsBackground = true
            };
            thread.Start();
            lock (_threads)
            {
                _threads.Add(id, thread);
            }
        }

        /// <summary>
        /// Enqueues the specified task.
        /// </summary>
        /// <typeparam name="T">The task result.</typeparam>
        /// <param name="f">The task.</param>
        /// <returns></returns>
        public Task<T> Enqueue<T>(Func<T> f)
        {
            var t0 = new Task<T>(f);
            // After Dispose, CompleteAdding makes Add throw. Otherwise the returned Task completes
            // once a worker has run it.
            _queue.Add(t0);
            _eventWaitHandle.Set();
            return t0;
        }

        /// <summary>
        /// Performs the application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            _cancellationToken.Cancel();
            _queue.CompleteAdding();
        }
    }
}
