using System;
using System.Reflection;

namespace Seldevel.Model
{
    [Flags]
    [Obfuscation(ApplyToMembers = true)]
    public enum GridType
    {
        None = 0, SingleTarget = 1, Summary = 2
    }
}
