/*
 * Lets an event whose handlers return tasks be awaited as a whole. InvokeAsync forwards to the
 * extension InvokeAllAsync. That method splits the multicast delegate into its subscribers and
 * calls each in subscription order on the calling thread. It returns one task that completes when
 * all the returned tasks have completed. A null delegate, meaning no subscribers, yields an
 * already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App.Core
{
    /// <summary>
    /// Broadcast event handler.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The args.</param>
    /// <returns></returns>
    public delegate Task AsyncHandler<in T>(object sender, T args);

    /// <summary>
    /// Broadcast event handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <returns></returns>
    public delegate Task AsyncNotification(object sender);

    /// <summary>
    /// Broadcast event handler extension.
    /// </summary>
    public static class AsyncDelegateExtensions
    {
        /// <summary>
        /// Calls all event handlers (and handlers subscribed to handlers), and won't return until all service calls have finished
        /// (not including downstream fanouts).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="br">Object, event being broadcast.</param>
        /// <param name="sender">sender</param>
        /// <param name="args">T</param>
        /// <returns></returns>
        public static Task InvokeAsync<T>(AsyncHandler<T> br, object sender, T args)
        {
            // Plain static form for callers that do not use extension syntax. It behaves exactly
            // like InvokeAllAsync.
            return InvokeAllAsync(br, sender, args);
        }

        /// <summary>
        /// Calls all event handlers (and handlers subscribed to handlers), and won't return until all service calls have finished
        /// (not including downstream fanouts).
        /// </summary>
        /// <param name="br">Object, event being broadcast.</param>
        /// <param name="sender">sender</param>
        /// <returns></returns>
        public static Task InvokeAsync(AsyncNotification br, object sender)
        {
            return InvokeAllAsync(br, sender);
        }

        /// <summary>
        /// Calls all event handlers (and handlers subscribed to handlers), and won't return until all service calls have finished
        /// (not including downstream fanouts).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="br">Object, event being broadcast.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args">T</param>
        /// <returns></returns>
        public static Task InvokeAllAsync<T>(this AsyncHandler<T> br, object sender, T args)
        {
            if (br != null)
            {
                var listeners = new List<Task>();

                // Invoking a multicast delegate directly would return only the last handler's
                // Task, so each subscriber is called separately to collect every task.
                foreach (var subscriber in br.GetInvocationList())
                {
                    if (!(subscriber is AsyncHandler<T> handler))
                        //since the static type is AsyncHandler<T>, this should never happen
                        continue;

                    // Each handler runs synchronously until its first await. If one throws before
                    // returning a task, the exception leaves this method at once and later
                    // subscribers are not called.
                    listeners.Add(handler.Invoke(sender, args));
                }

                // WhenAll completes only after every task has finished, and it faults with all
                // their exceptions if any task faults. A null task returned by a handler makes
                // WhenAll throw ArgumentException.
                return Task.WhenAll(listeners.ToArray());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls all event handlers (and handlers subscribed to handlers), and won't return until all service calls have finished
        /// (not including downstream fanouts).
        /// </summary>
        /// <param name="br">Object, event being broadcast.</param>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        public static Task InvokeAllAsync(this AsyncNotification br, object sender)
        {
            if (br != null)
            {
                var listeners = new List<Task>();

                foreach (var subscriber in br.GetInvocationList())
                {
                    if (!(subscriber is AsyncNotification handler))
                        //since the static type is AsyncNotification, this should never happen
                        continue;

                    // Follows the same rules as the generic version: a synchronous throw stops the
                    // fan-out, and the returned task waits for every handler.
                    listeners.Add(handler.Invoke(sender));
                }
                return Task.WhenAll(listeners.ToArray());
            }

            return Task.CompletedTask;
        }
    }
}
