/*
 * Provides an async mutex that lets the same logical flow re-enter without deadlock. Each flow is
 * tagged by an ExecutionContextToken kept in an AsyncLocal, and the current holder's token is
 * stored in _lockOwner. AcquireAsync tags the flow first. If this flow already holds the lock, it
 * returns a no-op disposable. Otherwise it waits on a one-slot semaphore and returns a disposable
 * whose Dispose clears the owner and releases the slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace App.Core
{
    /// <summary>
    /// Used to hold the instance for request count tracking.
    /// </summary>
    internal class ExecutionContextToken
    {
        /// <summary>
        /// The initial value.
        /// </summary>
        private static long _initial;

        /// <summary>
        /// The identifier.
        /// </summary>
        public long Id = Interlocked.Increment(ref _initial);
    }

    /// <summary>
    /// Every AcquireAsync must be paired with disposing its result. Only the outermost acquisition
    /// in a flow releases the semaphore.
    /// </summary>
    public class ScopedAsyncLock
    {
        /// <summary>
        /// The lock owner.
        /// </summary>
        private ExecutionContextToken _lockOwner;

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly string _owner;

        /// <summary>
        /// The request asynchronous.
        /// </summary>
        private readonly AsyncLocal<ExecutionContextToken> _requestAsync = new AsyncLocal<ExecutionContextToken>();

        /// <summary>
        /// The lock synchronously
        /// </summary>
        private readonly SemaphoreSlim _lockSync = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopedAsyncLock"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public ScopedAsyncLock(string owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Creates new instance of the request counter.
        /// </summary>
        public void EnsureContextToken()
        {
            var localRequest = _requestAsync;
            if (localRequest.Value == null)
            {
                // This is called from the non-async AcquireAsync so that the AsyncLocal value set
                // here stays in the caller's execution context. A value set inside an async method
                // is discarded when that method returns.
                localRequest.Value = new ExecutionContextToken();
            }
        }

        /// <summary>
        /// For asynchronous requests, queue them to make sure ordering is correct.
        /// </summary>
        /// <param name="maxLockTime">The maximum lock time.</param>
        /// <returns></returns>
        public Task<IDisposable> AcquireAsync(TimeSpan maxLockTime = new TimeSpan())
        {
            EnsureContextToken();
            return AcquireCoreAsync(maxLockTime);
        }

        /// <summary>
        /// For asynchronous requests, queue them to make sure ordering is correct.
        /// </summary>
        /// <param name="maxLockTime">The maximum lock time.</param>
        /// <returns></returns>
        private async Task<IDisposable> AcquireCoreAsync(TimeSpan maxLockTime = new TimeSpan())
        {
            ExecutionContextToken request = _requestAsync.Value;
            if (_lockOwner != null && _lockOwner == request)
            {
                // I can only assume that at this point if I were locked,
                // everyone that follows is part of my chain.
                // therefore it's safe to do nothing and return a non-disposing disposable.
                // note, this can't be set from the callback below.
                return new NoOpDisposable();
            }
            // A default TimeSpan, including an explicit zero, means 5 minutes. For example,
            // AcquireAsync() waits up to 5 minutes and AcquireAsync(TimeSpan.FromSeconds(10))
            // waits up to 10 seconds.
            var lockWasTaken = await _lockSync.WaitAsync(maxLockTime != default(TimeSpan) ? maxLockTime : TimeSpan.FromMinutes(5));
            if (!lockWasTaken)
            {
                //we timed out
                var exceptionText = Localization.Messages.GetLiteral56() + _owner + Localization.Messages.GetLiteral57();
                var exception = new LockAcquisitionException(exceptionText);
                // Stores the stack at the moment of the timeout in the exception's Data, under a
                // key taken from the string table.
                exception.Data[Localization.Messages.GetLiteral58()] = Environment.StackTrace;
                throw exception;
            }

            // Set only after the semaphore is held, so _lockOwner names the flow that owns the
            // slot.
            _lockOwner = request;
            return new ActionDisposable(ReleaseLock);
        }

        /// <summary>
        /// Clears the owner and releases the lock.
        /// </summary>
        private void ReleaseLock()
        {
            // The owner is cleared before Release so that a waiter which gets the slot next cannot
            // have its new owner overwritten by this null.
            _lockOwner = null;
            _lockSync.Release();
        }

        /// <summary>
        /// A locker to make sure things are awaited correctly.
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        private class NoOpDisposable : IDisposable
        { public void Dispose() { } }

        /// <summary>
        /// A locker class to make sure things are awaited.
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        private class ActionDisposable : IDisposable
        {
            /// <summary>
            /// The dispose action to call.
            /// </summary>
            private Action _lock;

            /// <summary>
            /// Initializes a new instance of the <see cref="ActionDisposable"/> class.
            /// </summary>
            /// <param name="lock"></param>
            public ActionDisposable(Action @lock)
            {
                _lock = @lock;
            }

            /// <summary>
            /// Perform dispose action.
            /// </summary>
            public void Dispose()
            {
                if (_lock == null)
                {
                    return;
                }

                _lock();
                // Clearing the action makes a second Dispose do nothing, so one acquisition
                // releases the semaphore at most once.
                _lock = null;
            }
        }
    }
}
