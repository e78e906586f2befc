using Seldevel.Licensing;

namespace Collector
{
    /// <summary>
    /// The licence check of the modes a paid licence unlocks: choosing the dynamic-DNS mode of a
    /// trace (a free or unknown licence leaves it on Auto) and the packet ids a PP2 export carries.
    /// </summary>
    public static class DynamicDnsGuard
    {
        /// <summary>The licence level lets the user choose (a paid mode: Standard, Professional, Sidekick).</summary>
        public static bool IsAllowed(LicenseStatusMode mode)
        {
            return mode == LicenseStatusMode.Standard || mode == LicenseStatusMode.Professional || mode == LicenseStatusMode.Sidekick;
        }

        /// <summary>The licence level rules the mode: dynamic DNS stays Auto.</summary>
        public static bool A(LicenseStatusMode mode)
        {
            return !IsAllowed(mode);
        }
    }
}
