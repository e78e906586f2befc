using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ContractAttribute : Attribute
    {
        public ContractAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; }
    }
}
