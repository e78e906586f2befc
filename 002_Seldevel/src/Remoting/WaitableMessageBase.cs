using System;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// A call that waits for its reply. A proxy keeps its calls in flight in
    /// <see cref="Remotable._waitableMessages"/> until the reply (or the failure) arrives.
    /// </summary>
    public class WaitableMessageBase : Message
    {
        private readonly TaskCompletionSource<object> reply =
            new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        public WaitableMessageBase(string contractId, string memberName, object[] args)
            : base(contractId, memberName, args)
        {
        }

        public Task<object> Reply => reply.Task;

        public bool IsCompleted => reply.Task.IsCompleted;

        public void SetResult(object value) => reply.TrySetResult(value);

        public void SetException(Exception error) => reply.TrySetException(error);

        public void Cancel() => reply.TrySetCanceled();
    }
}
