using System;

namespace IxdaRex.Mac.Models
{
    /// <summary>An exception that ends the process, reported through the crash-report process.</summary>
    public class AppCrashedException : Exception
    {
        public AppCrashedException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }

        public AppCrashedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
