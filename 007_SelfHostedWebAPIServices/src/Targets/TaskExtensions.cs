using System;
using System.Threading.Tasks;

namespace Targets
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs <paramref name="after"/> when the task ends, with its exception (null when it
        /// ran to completion), so a fire-and-forget send never leaves an unobserved fault.
        /// </summary>
        public static Task Finally(this Task task, Action<Exception> after)
        {
            if (task == null)
                return null;
            return task.ContinueWith(t =>
            {
                after?.Invoke(t.IsFaulted ? t.Exception?.GetBaseException() : null);
            }, TaskScheduler.Default);
        }
    }
}
