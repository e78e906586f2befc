using System;
using System.Threading;

namespace A
{
    /// <summary>
    /// Throttles a callback: the first call within a span runs the action once the span has passed,
    /// with the argument of the last call; calls in between only replace that argument.
    /// </summary>
    public static class Throttler
    {
        public static Action<T> A<T>(TimeSpan span, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var gate = new object();
            bool pending = false;
            T latest = default(T);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                T value;
                lock (gate)
                {
                    pending = false;
                    value = latest;
                }
                action(value);
            }, null, Timeout.Infinite, Timeout.Infinite);

            return value =>
            {
                lock (gate)
                {
                    latest = value;
                    if (pending)
                    {
                        return;
                    }
                    pending = true;
                    timer.Change(span, Timeout.InfiniteTimeSpan);
                }
            };
        }
    }
}
