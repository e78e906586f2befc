/*
 * Defines a serializable exception for setting errors, with the standard constructors: none, a
 * message, a message with an inner exception, and the protected one that rebuilds it from
 * serialized data.
 */
namespace App.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.CompilerServices;

    [Serializable]
    public class SettingException : Exception
    {
        public SettingException()
        {
        }

        public SettingException(string message) : base(message)
        {
        }

        public SettingException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SettingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
