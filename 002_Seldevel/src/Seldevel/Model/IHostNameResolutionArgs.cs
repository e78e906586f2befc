using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IHostNameResolutionArgs : IHost
    {
        [Member(5)]
        string CollectorID { get; }
        [Member(6)]
        int HostCount { get; }
        [Member(7)]
        string OutName { get; }
    }
}
