/*
 * Provides a two-sided signal built on a semaphore that starts empty and has a maximum count of 1.
 * TryEnter posts one release when none is outstanding, tracked by _locker going from 0 to 1, and
 * otherwise records a pending request. WaitAsync consumes the release, clears _locker and, if a
 * request was recorded, posts one more. Close posts a final release and then makes both calls
 * return false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace App.Core
{
    /// <summary>
    /// Synchronization object.
    /// </summary>
    public sealed class AsyncLock
    {
        /// <summary>
        /// Flag if locked (0) or unlocked (1).
        /// </summary>
        private int _locker;

        private readonly SemaphoreSlim _ss = new SemaphoreSlim(0, 1);

        /// <summary>
        /// Flag if someone want to lock async.
        /// </summary>
        private int _lockRequested;

        /// <summary>
        /// Flag if object has been closed.
        /// </summary>
        private volatile bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncLock"/> class.
        /// </summary>
        public AsyncLock()
        {
            _locker = 0;
            _lockRequested = 0;
            _disposed = false;
        }

        /// <summary>
        /// Synchronously locks the object. If it can't lock, instead it just returns.
        /// </summary>
        /// <returns><c>true</c> if locked, <c>false</c> otherwise.</returns>
        public bool TryEnter()
        {
            if (_disposed)
                // Cannot lock if closed.
                return false;

            // For example, TryEnter returns true and the count becomes 1. A second TryEnter
            // returns false and sets the request flag. WaitAsync then takes the count to 0, resets
            // _locker, sees the flag and posts again, so the next WaitAsync returns at once.
            if (Interlocked.CompareExchange(ref _locker, 1, 0) == 0)
            {
                try
                {
                    // The maximum count is 1, so a release while the count is already 1 throws
                    // SemaphoreFullException. That exception is ignored and the count stays at 1.
                    _ss.Release();
                }
                catch (SemaphoreFullException)
                {

                }
                return true;
            }
            Interlocked.Exchange(ref _lockRequested, 1);
            return false;
        }

        /// <summary>
        /// Locks the object asynchronous.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public Task<bool> WaitAsync(int timeout, CancellationToken token = default(CancellationToken))
        {
            // Only -1 is mapped to infinite. Any other negative value becomes a negative TimeSpan,
            // which the overload rejects.
            var timeoutTimeSpan = timeout == -1 ?
                System.Threading.Timeout.InfiniteTimeSpan :
                TimeSpan.FromMilliseconds(timeout);

            return WaitAsync(timeoutTimeSpan, token);
        }

        /// <summary>
        /// Locks the object asynchronous.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public async Task<bool> WaitAsync(TimeSpan timeout, CancellationToken token = default(CancellationToken))
        {
            if (_disposed)
                // Cannot lock if closed.
                return false;

            if (timeout < TimeSpan.Zero && timeout != System.Threading.Timeout.InfiniteTimeSpan)
                throw new ArgumentOutOfRangeException(Localization.Messages.GetLiteral55());

            // If the token is cancelled, the wait throws OperationCanceledException. If a finite
            // timeout expires, including a zero timeout that polls once, the method returns false
            // and leaves the flags alone.
            if (timeout == System.Threading.Timeout.InfiniteTimeSpan)
                await _ss.WaitAsync(token).ConfigureAwait(false);
            else if (!await _ss.WaitAsync(timeout, token).ConfigureAwait(false))
                return false;

            //in case the lock request is pending
            Interlocked.Exchange(ref _locker, 0);

            if (Interlocked.Exchange(ref _lockRequested, 0) == 1)
                if (Interlocked.CompareExchange(ref _locker, 1, 0) == 0)
                {
                    try
                    {
                        _ss.Release();
                    }
                    catch
                    {

                    }
                }
            return true;
        }

        /// <summary>
        /// Closes the lock.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Close(Exception exception = null)
        {
            // In case this is being done in the middle of a lock request.
            TryEnter();

            // Set after TryEnter, because once _disposed is true TryEnter returns false without
            // releasing.
            _disposed = true;

            Interlocked.Exchange(ref _lockRequested, 0);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is closed; otherwise, <c>false</c>.
        /// </value>
        public bool IsClosed => _disposed;
    }
}
