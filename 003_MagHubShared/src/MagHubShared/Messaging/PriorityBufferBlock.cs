using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace MagHubShared.Messaging
{
    /// <summary>
    /// A buffer whose items are received highest priority first, in posting order within a priority.
    /// </summary>
    public class PriorityBufferBlock<T>
    {
        readonly SortedDictionary<Priority, Queue<T>> queues = new(Comparer<Priority>.Create((x, y) => y.CompareTo(x)));
        TaskCompletionSource<bool> changed;
        bool completed;
        int count;

        public PriorityBufferBlock(DataflowBlockOptions options)
        {
            options.CancellationToken.Register(Complete);
        }

        public bool Post(T item, Priority priority)
        {
            TaskCompletionSource<bool> signal;
            lock (queues)
            {
                if (completed)
                    return false;
                if (!queues.TryGetValue(priority, out var queue))
                    queues[priority] = queue = new Queue<T>();
                queue.Enqueue(item);
                count++;
                signal = changed;
                changed = null;
            }
            signal?.TrySetResult(true);
            return true;
        }

        public void Complete()
        {
            TaskCompletionSource<bool> signal;
            lock (queues)
            {
                completed = true;
                signal = changed;
                changed = null;
            }
            signal?.TrySetResult(true);
        }

        public async Task<bool> OutputAvailableAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                Task wait;
                lock (queues)
                {
                    if (count > 0)
                        return true;
                    if (completed)
                        return false;
                    wait = (changed ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously)).Task;
                }
                await wait.WaitAsync(cancellationToken);
            }
        }

        public async Task<T> ReceiveAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                lock (queues)
                {
                    foreach (var queue in queues.Values)
                    {
                        if (queue.Count > 0)
                        {
                            count--;
                            return queue.Dequeue();
                        }
                    }
                    if (completed)
                        throw new InvalidOperationException("The block is complete and empty");
                }
                if (!await OutputAvailableAsync(cancellationToken))
                    throw new InvalidOperationException("The block is complete and empty");
            }
        }

        public IDisposable LinkTo(ITargetBlock<T> target, DataflowLinkOptions linkOptions)
        {
            var unlink = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                try
                {
                    while (await OutputAvailableAsync(unlink.Token))
                        target.Post(await ReceiveAsync(unlink.Token));
                    if (linkOptions.PropagateCompletion)
                        target.Complete();
                }
                catch (OperationCanceledException)
                {
                }
            });
            return unlink;
        }
    }
}
