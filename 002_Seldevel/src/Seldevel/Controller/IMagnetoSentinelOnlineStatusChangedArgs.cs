/*
 * Carries one sentinel's unique ID and whether it is now online, as Member ordinals 1 and 2.
 */
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IMagnetoSentinelOnlineStatusChangedArgs
    {
        [Member(1)]
        string SentinelUniqueID { get; set; }
        [Member(2)]
        Boolean IsOnline { get; set; }
    }
}
