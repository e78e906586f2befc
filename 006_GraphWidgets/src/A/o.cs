using System;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Task helpers of the application shell: hand a task's outcome on to a completion source, and
    /// watch a task run without awaiting it so its failure reaches a handler.
    /// </summary>
    public static class o
    {
        /// <summary>
        /// Completes <paramref name="completion"/> the way <paramref name="task"/> ends (result,
        /// failure or cancellation), so whoever waits on the completion source waits for the task.
        /// </summary>
        public static void A<T>(Task<T> task, TaskCompletionSource<T> completion)
        {
            task.ContinueWith(t =>
            {
                if (t.IsCanceled)
                    completion.TrySetCanceled();
                else if (t.IsFaulted)
                    completion.TrySetException(t.Exception.InnerExceptions);
                else
                    completion.TrySetResult(t.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>Lets <paramref name="task"/> run unawaited; a failure is passed to <paramref name="onError"/>.</summary>
        public static void A(Task task, Action<Exception> onError)
        {
            task.ContinueWith(t =>
            {
                var exception = t.Exception?.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                onError?.Invoke(exception);
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
