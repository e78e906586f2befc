using System;
using System.Threading;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// An async lock that one async flow may take again while it holds it (the storage code takes a
    /// gate in a scope and again in the calls that scope makes). The holder is the flow's AsyncLocal
    /// token; a nested entry only counts, and the gate opens when the outermost lease is disposed.
    /// A zero timeout waits as long as it takes.
    /// </summary>
    public class AsyncGate : IDisposable
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private readonly AsyncLocal<object> flowToken = new AsyncLocal<object>();
        private readonly object sync = new object();
        private object owner;
        private int depth;
        private bool disposed;

        public AsyncGate(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsDisposed => disposed;

        public Task<IDisposable> LockAsync(TimeSpan timeout)
        {
            return EnterAsync(timeout);
        }

        public Task<IDisposable> A(TimeSpan timeout)
        {
            return EnterAsync(timeout);
        }

        public Task<IDisposable> EnterAsync(TimeSpan timeout)
        {
            EnsureNotDisposed();
            object token = flowToken.Value;
            lock (sync)
            {
                if (token != null && ReferenceEquals(owner, token))
                {
                    depth++;
                    return Task.FromResult<IDisposable>(new Lease(this));
                }
            }
            if (token == null)
            {
                // Set here, outside an async method, so the caller's flow keeps the token.
                token = new object();
                flowToken.Value = token;
            }
            return AcquireAsync(token, timeout);
        }

        private async Task<IDisposable> AcquireAsync(object token, TimeSpan timeout)
        {
            if (timeout > TimeSpan.Zero)
            {
                if (!await semaphore.WaitAsync(timeout).ConfigureAwait(false))
                    throw new TimeoutException(Name);
            }
            else
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
            }
            lock (sync)
            {
                owner = token;
                depth = 1;
            }
            return new Lease(this);
        }

        private void Exit()
        {
            lock (sync)
            {
                if (depth <= 0)
                    return;
                depth--;
                if (depth > 0)
                    return;
                owner = null;
            }
            if (!disposed)
                semaphore.Release();
        }

        /// <summary>
        /// Checks the gate is usable, and gives the caller's flow its token: the wrappers that take a
        /// lease in an async method of their own (ScopedHandle, HostCollection) call this first, so the
        /// lease belongs to the caller's flow and the caller can enter the gate again while holding it.
        /// </summary>
        public void EnsureNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(Name ?? nameof(AsyncGate));
            if (flowToken.Value == null)
                flowToken.Value = new object();
        }

        public void A()
        {
            EnsureNotDisposed();
        }

        public void Dispose()
        {
            disposed = true;
        }

        private sealed class Lease : IDisposable
        {
            private AsyncGate gate;

            public Lease(AsyncGate gate)
            {
                this.gate = gate;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref gate, null)?.Exit();
            }
        }
    }
}
