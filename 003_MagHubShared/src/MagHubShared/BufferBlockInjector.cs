/*
 * Lets code wait for the next incoming message of a given type, optionally filtered by a
 * predicate, while the receive path offers each message to the waiters before handling it.
 * WaitForResponse registers a waiter in a list guarded by a lock and awaits it.
 * ReleaseAwaitersAndPossiblyHandle completes the first matching waiter and tells its caller
 * whether the message was consumed. A waiter is removed from the list when its await ends, whether
 * by a match or by cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MagHubShared
{
    public class BufferBlockInjector
    {
        readonly List<responseWaitedFor> responsesBeingAwaited = new List<responseWaitedFor>();

        public BufferBlockInjector()
        {
        }

        /// <summary>
        /// Matching uses the exact runtime type, so a subclass of the awaited type does not match;
        /// only the first matching waiter in registration order is completed, and false tells the
        /// caller to handle the message as usual.
        /// </summary>
        public bool ReleaseAwaitersAndPossiblyHandle(object message)
        {
            lock (responsesBeingAwaited)
            {
                foreach (responseWaitedFor awaitedResponse in responsesBeingAwaited)
                {
                    if (message.GetType() == awaitedResponse.ClassToMatch && (awaitedResponse.expectedMsgPredicate == null || awaitedResponse.expectedMsgPredicate(message)))
                    {
                        awaitedResponse.awaitTask.TrySetResult(message);

                        // Returning this stops the normal BufferBlock process from beginning
                        return !awaitedResponse.PeekOnly;
                    }
                }
            }

            return false;
        }

        private class responseWaitedFor
        {
            public Type ClassToMatch;
            public bool PeekOnly;
            public Func<object, bool> expectedMsgPredicate;
            public TaskCompletionSource<object> awaitTask;
        }

        /// <summary>
        /// Cancelling the token faults the wait with MagHubMessageAwaiterTimeoutException rather
        /// than OperationCanceledException; RunContinuationsAsynchronously keeps the awaiting code
        /// from running inside ReleaseAwaitersAndPossiblyHandle's lock.
        /// </summary>
        public async Task<TMsgType> WaitForResponse<TMsgType>(Func<TMsgType, bool> expectedMsgPredicate = null, bool PeekOnly = false, CancellationToken cancellationToken = default)
        {
            Func<object, bool> genericParamPredicate = null;
            if (expectedMsgPredicate != null)
                genericParamPredicate = (object inParam) => expectedMsgPredicate((TMsgType)inParam);

            var messageWaiter = new responseWaitedFor()
            {
                ClassToMatch = typeof(TMsgType),
                expectedMsgPredicate = genericParamPredicate,
                PeekOnly = PeekOnly,
                awaitTask = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously)
            };

            using (cancellationToken.Register(() => messageWaiter.awaitTask.TrySetException(new MagHubMessageAwaiterTimeoutException(typeof(TMsgType)))))
            {
                try
                {
                    lock (responsesBeingAwaited)
                        responsesBeingAwaited.Add(messageWaiter);

                    return (TMsgType)await messageWaiter.awaitTask.Task;
                }
                finally
                {
                    lock (responsesBeingAwaited)
                        responsesBeingAwaited.Remove(messageWaiter);
                }
            }
        }
    }
}
