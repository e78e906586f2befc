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
        Free = 100,
        // names the application uses for the same modes
        None = Unknown,
        FREE = Free,
        STANDARD = Standard,
        d = Free,
        c = Standard,
        CommunityTrial = Free,
        TrialLicense = Standard,
        PowerUp = Professional,
        // licence statuses (what the licence is, beside the mode it runs in)
        Unlicensed = 200,
        Trial = 201,
        Licensed = 202,
        Licensed_Unrestricted = 203,
        Expired = 204,
        Restricted = 205
    }
}
