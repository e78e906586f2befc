using System;
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface INextTraceStartedEventArgs
    {
        [Member(1)]
        DateTime NextTest { get; }
        [Member(2)]
        TimeSpan TimeToNextTest { get; }
        [Member(3)]
        string PluginType { get; }
        [Member(4)]
        long PluginID { get; }
    }
}
