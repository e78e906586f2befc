using System;

namespace Storage
{
    public class MissingConnectionException : Exception
    {
        public MissingConnectionException(string message) : base(message)
        {
        }
    }
}
