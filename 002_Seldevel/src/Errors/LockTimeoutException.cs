using System;

namespace Errors
{
    /// <summary>A Profiler lock was not had within its timeout.</summary>
    public class LockTimeoutException : TimeoutException
    {
        public LockTimeoutException()
        {
        }

        public LockTimeoutException(string message) : base(message)
        {
        }

        public LockTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
