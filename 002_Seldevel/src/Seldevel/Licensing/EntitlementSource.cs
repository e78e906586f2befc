/*
 * Where an entitlement came from, with explicit values 0 to 5; None is 0, the default.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Licensing
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum EntitlementSource
    {
        None = 0,
        Bundle = 1,
        KeyCode = 2,
        Trial = 3,
        AppStore = 4,
        Converted = 5
    }
}
