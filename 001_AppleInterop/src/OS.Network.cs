/*
 * Runs reverse DNS lookups through a queue served by background workers, and passes
 * name-to-address lookups to System.Net.Dns. Each queued request pairs an address with a
 * completion source. A worker takes the request, resolves names with CFHostResolver, and completes
 * the source with the names or the error. The first instance constructed becomes the process-wide
 * default. Dispose stops new requests and cancels the workers.
 */
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Net;

namespace Apple.Interop
{
    public partial class AsyncDnsResolver : IHostResolver, IAsyncHostResolver, IDisposable, CacheEntries.DnsResolver, App.Networking.IAddressResolver
    {
        /// <summary>
        /// Guards the defaultResolver registration when several threads construct instances at
        /// once.
        /// </summary>
        private static readonly object syncRoot = new object();
        private readonly Channel<(IPAddress, TaskCompletionSource<string[]>)> requests;
        private readonly CancellationTokenSource cancellation;
        private const int WorkerCount = 10;
        private readonly Task[] workers;

        private static AsyncDnsResolver defaultResolver = null;
        /// <summary>
        /// Returns the registered instance, or constructs a new one, which registers itself if no
        /// default exists yet.
        /// </summary>
        public static AsyncDnsResolver GetDefault()
        {
            if (defaultResolver != null) return defaultResolver;
            else return new AsyncDnsResolver();
        }

        public AsyncDnsResolver() : this(true)
        {
        }

        /// <summary>
        /// c chooses how failure is reported: true rethrows the worker's exception, false returns
        /// an empty array. Writing to the unbounded channel never waits for space, but it throws
        /// once Dispose has completed the writer or cancelled the token.
        /// </summary>
        public async Task<string[]> QueueResolve(IPAddress b, bool c)
        {
            var tcs = new TaskCompletionSource<string[]>();
            await requests.Writer.WriteAsync((b, tcs), cancellation.Token);
            try {
                return await tcs.Task;
            } catch when (!c) {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Several workers read the same channel, so each request goes to only one of them. TryRead
        /// drains everything currently queued before waiting again. GetNames(true) throws on
        /// failure, so errors reach the caller through TrySetException. Cancellation ends the loop
        /// through OperationCanceledException, which is swallowed.
        /// </summary>
        private async Task ProcessQueueAsync(CancellationToken cancellationToken)
        {
            try {
                while (!cancellationToken.IsCancellationRequested) {
                    if (await requests.Reader.WaitToReadAsync(cancellationToken)) {
                        while (requests.Reader.TryRead(out var tuple)) {
                            try {
                                using(var work = new CFHostResolver(tuple.Item1))
                                    tuple.Item2.SetResult(work.GetNames(true));
                            }
                            catch (Exception ex) {
                                tuple.Item2.TrySetException(ex);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) {}
        }

        /// <summary>
        /// c is ignored, so addresses of every family come back.
        /// </summary>
        public Task<IPAddress[]> ResolveNameAsync(string b, System.Net.Sockets.AddressFamily c)
        {
            return System.Net.Dns.GetHostAddressesAsync(b);
        }

        private Task RunWorker() => ProcessQueueAsync(cancellation.Token);
        private Task RunSingleWorker() => ProcessQueueAsync(cancellation.Token);

        /// <summary>
        /// b true starts WorkerCount (10) workers, b false starts a single one; all of them run the
        /// same loop.
        /// </summary>
        public AsyncDnsResolver(bool b)
        {
            var cco = new UnboundedChannelOptions
            {
                SingleReader = false,
                SingleWriter = false
            };
            requests = Channel.CreateUnbounded<(IPAddress, TaskCompletionSource<string[]>)>(cco);
            cancellation = new CancellationTokenSource();

            if (b) {
                workers = new Task[AsyncDnsResolver.WorkerCount];
                for (int i = 0; i < AsyncDnsResolver.WorkerCount; i++) {
                    workers[i] = Task.Run(new Func<Task>(this.RunWorker), cancellation.Token);
                }
            }
            else {
                workers = new Task[] {
                    Task.Run(new Func<Task>(this.RunSingleWorker), cancellation.Token)
                };
            }

            // Only the first instance to reach this point becomes the default; later instances do
            // not replace it.
            lock (syncRoot) {
                if (AsyncDnsResolver.defaultResolver == null) {
                    AsyncDnsResolver.defaultResolver = this;
                }
            }
        }

        /// <summary>
        /// Completing the writer makes further QueueResolve calls fail. Cancelling wakes workers
        /// waiting in WaitToReadAsync so that they exit.
        /// </summary>
        public void Dispose()
        {
            requests.Writer.Complete();
            cancellation.Cancel();
            cancellation.Dispose();
        }
    }
}
