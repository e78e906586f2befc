using System;

namespace SharedWebAPI
{
    /// <summary>
    /// Exceptions the web services throw and the hub turns into status codes (404, 401) for the
    /// client.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class MainStructures
    {
        public class NotFoundException : Exception
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
        }

        public class UnauthorizedException : Exception
        {
            public UnauthorizedException() { }
            public UnauthorizedException(string message) : base(message) { }
        }
    }
}
