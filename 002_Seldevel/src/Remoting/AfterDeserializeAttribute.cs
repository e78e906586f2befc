using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class AfterDeserializeAttribute : Attribute
    {
    }
}
