/*
 * Subscription states numbered implicitly from 0, so an unset value reads as Terminated.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Licensing
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum SubscriptionStatus
    {
        Terminated, Active, Cancelled, Failed, ExpiredNoServer, Expired, ExpiredDelPending
    }
}
