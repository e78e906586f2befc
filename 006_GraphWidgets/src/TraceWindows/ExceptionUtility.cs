using System;
using System.Linq;

namespace TraceWindows
{
    /// <summary>Tells errors a window expects while it closes or a task is cancelled from real failures.</summary>
    public static class ExceptionUtility
    {
        /// <summary>
        /// True for a cancellation, a disposed object (the window or its session closed meanwhile),
        /// or an aggregate made only of those.
        /// </summary>
        public static bool IsExpectedException(Exception exception)
        {
            switch (exception)
            {
                case null:
                    return false;
                case OperationCanceledException _:
                case ObjectDisposedException _:
                    return true;
                case AggregateException aggregate:
                    var inner = aggregate.Flatten().InnerExceptions;
                    return inner.Count > 0 && inner.All(IsExpectedException);
                default:
                    return false;
            }
        }
    }
}
