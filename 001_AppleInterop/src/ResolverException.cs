using System;

namespace Apple.Interop
{
    public class ResolverException : Exception
    {
        public ResolverException(string message) : base(message)
        {
        }
    }
}
