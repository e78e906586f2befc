using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class MessageAsyncAttribute : Attribute
    {
        public MessageAsyncAttribute(MessagePriority priority, ThreadContext context)
        {
            Priority = priority;
            Context = context;
        }

        public MessagePriority Priority { get; }

        public ThreadContext Context { get; }
    }
}
