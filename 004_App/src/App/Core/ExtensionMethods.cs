/*
 * Attaches continuations to tasks: one set forwards a task's outcome into a TaskCompletionSource,
 * one routes faults to a callback, and one raises a callback when a task runs past a timeout.
 * Every timeout overload hands off to RaceTimeout, which races the task against Task.Delay and
 * keeps firing the callback each grace interval until the task ends. ThreadUtils only names the
 * calling thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace App.Core
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Forwards a cancellation, the first inner exception of a fault, or the result into
        /// completion; the Try setters leave completion alone if it is already set.
        /// </summary>
        public static void PropagateResult<T>(this Task<T> source, TaskCompletionSource<T> completion) { source.ContinueWith(task => { switch (task.Status) { case TaskStatus.Canceled: completion.TrySetCanceled(); break; case TaskStatus.Faulted: completion.TrySetException(task.Exception.InnerException); break; case TaskStatus.RanToCompletion: completion.TrySetResult(task.Result); break; default: Console.WriteLine(Localization.Messages.GetLiteral52() + task.Status.ToString()); break; } }); }
        /// <summary>
        /// The result is read by reflection from a property named by a localized literal; if that
        /// property is missing, holds another type or throws, completion gets default(T1).
        /// </summary>
        public static void PropagateResult<T1>(this Task source, TaskCompletionSource<T1> completion) { source.ContinueWith(task => { switch (task.Status) { case TaskStatus.Canceled: completion.TrySetCanceled(); break; case TaskStatus.Faulted: completion.TrySetException(task.Exception.InnerException); break; case TaskStatus.RanToCompletion: try { object result = task.GetType().GetProperty(Localization.Messages.GetLiteral53())?.GetValue(task); if (result is T1 value) { completion.TrySetResult(value); break; } } catch { } completion.TrySetResult(default); break; default: Console.WriteLine(Localization.Messages.GetLiteral52() + task.Status.ToString()); break; } }); }
        public static void CatchFaultAsync(this Task source, Action<Exception> onFault) { source.ContinueWith(task => onFault?.Invoke(task.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted); }
        public static Task ContinueOnFault(this Task source, Action<Exception> onFault) { return source.ContinueWith(task => onFault?.Invoke(task.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted); }
        /// <summary>
        /// Awaiting hands the callback the exception itself, and the returned task yields
        /// default(T) instead of faulting.
        /// </summary>
        public static async Task<T> CatchFaultAsync<T>(this Task<T> source, Action<Exception> onFault) { try { return await source; } catch (Exception e) { onFault?.Invoke(e); } return default; }
        public static async Task WithTimeout(this Task source, TimeSpan timeout, Action onTimeout) { await RaceTimeout(source, timeout, timeout, onTimeout); }
        public static async Task<T> WithTimeout<T>(this Task<T> source, TimeSpan timeout, Action onTimeout) { await RaceTimeout(source, timeout, timeout, onTimeout); return await source; }
        public static async Task WithTimeoutAndGrace(this Task source, TimeSpan timeout, TimeSpan grace, Action onTimeout) { await RaceTimeout(source, timeout, grace, onTimeout); }
        public static async Task<T> WithTimeoutAndGrace<T>(this Task<T> source, TimeSpan timeout, TimeSpan grace, Action onTimeout) { await RaceTimeout(source, timeout, grace, onTimeout); return await source; }
        /// <summary>
        /// Returns once source completes in any state and never rethrows its fault; the generic
        /// overloads surface it by awaiting source afterwards. With a 5 s timeout and 2 s grace on
        /// a task that takes 10 s, the callback fires at 5, 7 and 9 s.
        /// </summary>
        static async Task RaceTimeout(Task source, TimeSpan timeout, TimeSpan? grace, Action onTimeout) { if (source == null) throw new ArgumentNullException(Localization.Messages.GetLiteral54()); var task = Task.Delay(timeout); if ((await Task.WhenAny(source, task)) != task) return; onTimeout?.Invoke(); if (grace == null) { await source; return; } while (!source.IsCompleted) { task = Task.Delay(grace.Value); if ((await Task.WhenAny(source, task)) == task) onTimeout?.Invoke(); } }
    }
    public static class ThreadUtils
    {
        public static void SetCurrentThreadName(string name)
        {
            Thread.CurrentThread.Name = name;
        }
    }
}
