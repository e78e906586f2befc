using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ConstructClassAttribute : Attribute
    {
        public ConstructClassAttribute(ConstructType type)
        {
            Type = type;
        }

        public ConstructType Type { get; }
    }
}
