using System;
using Events;

namespace Seldevel.Controller
{
    /// <summary>Tells the exceptions that mean a remote collector is gone (closed or its connection lost).</summary>
    public static class ExceptionFilter
    {
        public static bool A(Exception e)
        {
            for (var current = e; current != null; current = current.InnerException)
            {
                if (current is CollectorDisconnectedException || current is ObjectDisposedException)
                    return true;
            }
            return false;
        }
    }
}
