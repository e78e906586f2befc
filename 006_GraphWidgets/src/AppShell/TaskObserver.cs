using System;
using System.Threading.Tasks;

namespace AppShell
{
    /// <summary>Watches a task started without awaiting it and hands its failure to a handler.</summary>
    public static class TaskObserver
    {
        public static void Observe(Task task, Action<Exception> onError)
        {
            if (task == null)
                return;
            task.ContinueWith(t =>
            {
                var error = t.Exception?.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                if (error is OperationCanceledException)
                    return;
                onError?.Invoke(error);
            }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
