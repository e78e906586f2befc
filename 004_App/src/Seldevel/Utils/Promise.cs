using System;
using System.Collections.Generic;

using System.Threading.Tasks;

namespace Seldevel.Utils
{
    public class Promise
    {

        enum PromiseStatus
        {
            Pending,
            Resolved,
            Rejected
        }

        Queue<Func<object, object>> queueResolveCallbacks = new Queue<Func<object, object>>();

        Queue<Action<Exception>> queueRejectCallbacks = new Queue<Action<Exception>>();

        Action finallyAction { get; set; }
        private object resolveLock = new object();
        private object rejectLock = new object();

        PromiseStatus Status;

        private object ResolvedValue { get; set; }
        private Exception RejectedException { get; set; }
        private readonly System.Threading.Tasks.TaskCompletionSource<object> _taskCompletionSource;
        private readonly System.Threading.Tasks.Task _task;

        public Promise(Action<Action<object>, Action<Exception>> resolver)
        {
            // Setup TaskCompletionSource to return result to caller.
            _taskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<object>();

            // Offload to thread pool
            _task = Task.Run(() =>
            {
                resolver(Resolve, Reject);
            });
        }

        /// <summary>
        /// Register a success callback
        /// </summary>
        /// <param name="onResolved"></param>
        public Promise then(Func<object, object> onResolved)
        {
            if (Status != PromiseStatus.Pending)
            {
                try
                {
                    onResolved(ResolvedValue);
                }
                catch (Exception ex)
                {
                    Reject(ex);
                }

                return this;
            }

            lock (resolveLock)
            {
                queueResolveCallbacks.Enqueue(onResolved);
            }
            
            return this;
        }

        /// <summary>
        /// Register a error callback
        /// </summary>
        /// <param name="onRejected"></param>
        public Promise @catch(Action<Exception> onRejected)
        {
            if (Status != PromiseStatus.Pending)
            {
                onRejected(RejectedException);
                return this;
            }

            lock (rejectLock)
            {
                queueRejectCallbacks.Enqueue(onRejected);
            }

            return this;
        }

        public void @finally(Action onFinally)
        {
            this.finallyAction = onFinally;
        }

        /// <summary>
        /// Call all the success callbacks
        /// </summary>
        /// <param name="value"></param>
        public void Resolve(object value)
        {
            ResolvedValue = value;
            Status = PromiseStatus.Resolved;
            _taskCompletionSource.SetResult(value);

            lock (resolveLock)
            {
                while (queueResolveCallbacks.Count > 0)
                {
                    var callback = queueResolveCallbacks.Dequeue();
                    var temp = callback(value);
                    if (temp != null)
                        value = temp;
                }
            }
            finallyAction?.Invoke();
            ClearQueues();
        }

        /// <summary>
        /// Fires all the failure callbacks
        /// </summary>
        /// <param name="ex"></param>
        public void Reject(Exception ex)
        {
            Status = PromiseStatus.Rejected;
            RejectedException = ex;



            lock (rejectLock)
            {
                while (queueRejectCallbacks.Count > 0)
                {
                    var callback = queueRejectCallbacks.Dequeue();
                    
                    if (callback == null)
                    {
                        // unhandled rejection
                        throw ex;
                    }

                    try
                    {
                        callback(ex);
                        _taskCompletionSource.TrySetException(ex);
                    }
                    catch (Exception fe)
                    {
                        // rethrow exception in the callback
                        throw new AggregateException(fe.Message, fe, ex);
                    }
                    
                    
                }
            }
            finallyAction?.Invoke();
            ClearQueues();
        }

        public System.Threading.Tasks.Task<object> GetTask()
        {
            return _taskCompletionSource.Task;
        }

        private void ClearQueues()
        {
            queueResolveCallbacks.Clear();
            queueRejectCallbacks.Clear();
            finallyAction = null;
        }
    }
}
