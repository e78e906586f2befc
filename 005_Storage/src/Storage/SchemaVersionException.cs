using System;

namespace Storage
{
    public class SchemaVersionException : Exception
    {
        public SchemaVersionException(string message) : base(message)
        {
        }
    }
}
