using System;

namespace IxdaRex.Mac
{
    /// <summary>
    /// A target could not be scanned (its text did not parse or its host did not resolve). The
    /// host scanner throws it for a target of a bulk add; the trace and summary windows and device
    /// discovery catch it.
    /// </summary>
    public class ScanException : Exception
    {
        public ScanException(string message) : base(message)
        {
        }

        public ScanException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
