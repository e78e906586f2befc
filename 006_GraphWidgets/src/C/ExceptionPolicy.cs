using System;
using System.Threading.Tasks;

namespace C
{
    /// <summary>
    /// Which exceptions a window passes over without a dialog: the ones a closing window or a
    /// cancelled operation raises (cancellation, an object already disposed).
    /// </summary>
    public static class ExceptionPolicy
    {
        public static bool A(Exception ex)
        {
            if (ex is AggregateException aggregate)
            {
                aggregate = aggregate.Flatten();
                foreach (var inner in aggregate.InnerExceptions)
                {
                    if (!A(inner))
                    {
                        return false;
                    }
                }
                return aggregate.InnerExceptions.Count > 0;
            }
            return ex is OperationCanceledException || ex is ObjectDisposedException;
        }
    }
}
