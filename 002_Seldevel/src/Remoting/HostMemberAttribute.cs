using System;

namespace Remoting
{
    // Marks the member that identifies the host of a contract.
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class HostMemberAttribute : Attribute
    {
    }
}
