/*
 * Exception for a message wait that timed out; its message ends with the awaited type's name.
 */
using System;

namespace MagHubShared
{
    public class MagHubMessageAwaiterTimeoutException : Exception
    {
        public MagHubMessageAwaiterTimeoutException(Type messageType)
            : base("Timeout waiting for message of type " + messageType.Name)
        {
        }
    }
}
