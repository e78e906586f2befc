using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event | AttributeTargets.Field, Inherited = true)]
    public sealed class MemberAttribute : Attribute
    {
        public MemberAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
