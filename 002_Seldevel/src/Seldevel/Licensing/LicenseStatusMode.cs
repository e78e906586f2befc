using Remoting;
using System.Reflection;

namespace Seldevel.Licensing
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum LicenseStatusMode
    {
        Unknown = 0,
        // changing these values will break old license installations and service instances
        Standard = 1,
        Professional = 3,
        Sidekick = 112,
        Free = 100
    }
}
