/*
 * Carries a session's DynamicDnsMode before and after a change, so handlers can compare both.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISessionDynamicDnsModeChangedEventArgs
    {
        [Member(1)]
        DynamicDnsMode OldMode { get; set; }

        [Member(2)]
        DynamicDnsMode NewMode { get; set; }
    }
}
