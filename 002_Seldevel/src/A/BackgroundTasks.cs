using System;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Lets work run on without being awaited while its failure is still reported.
    /// </summary>
    public static class BackgroundTasks
    {
        /// <summary>Reports the task's failure (not its cancellation) to onError.</summary>
        public static void A(Task task, Action<Exception> onError)
        {
            _ = ContinueWithHandleError(task, onError);
        }

        /// <summary>Completes when the task does; a failure goes to onError instead of being thrown.</summary>
        public static async Task ContinueWithHandleError(Task task, Action<Exception> onError)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }
}
