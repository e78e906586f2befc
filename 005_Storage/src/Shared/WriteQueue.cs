using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// A session's pending writes, run one after another in the order they were queued, off the
    /// caller's flow. <see cref="A"/> stops the queue: what is still waiting is dropped.
    /// </summary>
    public class WriteQueue
    {
        private readonly Channel<Func<Task>> channel = Channel.CreateUnbounded<Func<Task>>(new UnboundedChannelOptions { SingleReader = true });
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Action<Exception> onError;
        private readonly Task worker;
        private int pending;

        public WriteQueue(Action<Exception> onError)
        {
            this.onError = onError;
            worker = Task.Run(RunAsync);
        }

        /// <summary>The writes queued and not finished yet.</summary>
        public int Pending => Volatile.Read(ref pending);

        public bool Enqueue(Func<Task> write)
        {
            if (stop.IsCancellationRequested)
                return false;
            Interlocked.Increment(ref pending);
            if (channel.Writer.TryWrite(write))
                return true;
            Interlocked.Decrement(ref pending);
            return false;
        }

        /// <summary>Waits until the writes queued so far are done.</summary>
        public async Task FlushAsync()
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!Enqueue(() => { done.TrySetResult(true); return Task.CompletedTask; }))
                return;
            await Task.WhenAny(done.Task, worker);
        }

        private async Task RunAsync()
        {
            try
            {
                while (await channel.Reader.WaitToReadAsync(stop.Token))
                {
                    while (channel.Reader.TryRead(out var write))
                    {
                        try
                        {
                            if (!stop.IsCancellationRequested)
                                await write();
                        }
                        catch (Exception ex)
                        {
                            onError?.Invoke(ex);
                        }
                        finally
                        {
                            Interlocked.Decrement(ref pending);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>Stops the queue; writes still waiting are dropped.</summary>
        public void A()
        {
            stop.Cancel();
            channel.Writer.TryComplete();
        }
    }
}
