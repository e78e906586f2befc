/*
 * Identifies a target host by collector ID plus host ID, and carries its new IPAddress.
 */
using Remoting;
using System.Net;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ITargetHostChangedArgs
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        int HostID { get; set; }

        [Member(3)]
        IPAddress IPAddress { get; set; }
    }
}
