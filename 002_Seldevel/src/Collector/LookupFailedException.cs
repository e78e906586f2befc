using System;

namespace Collector
{
    /// <summary>
    /// A target name could not be turned into an address (a sidekick device without a usable IP string).
    /// </summary>
    public class LookupFailedException : Exception
    {
        public LookupFailedException(string message) : base(message)
        {
        }

        public LookupFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
