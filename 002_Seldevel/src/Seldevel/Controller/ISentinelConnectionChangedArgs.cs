/*
 * Reports a sentinel connection change as one flag, true when connected.
 */
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISentinelConnectionChangedArgs
    {
        [Member(1)]
        Boolean Connected { get; set; }
    }
}
