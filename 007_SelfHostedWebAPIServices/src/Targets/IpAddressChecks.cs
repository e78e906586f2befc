using System.Net;

namespace Targets
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class IpAddressChecks
    {
        /// <summary>True when the address is missing: null, None (not resolved) or Any.</summary>
        public static bool A(IPAddress address)
        {
            return address == null
                || address.Equals(IPAddress.None)
                || address.Equals(IPAddress.Any)
                || address.Equals(IPAddress.IPv6None)
                || address.Equals(IPAddress.IPv6Any);
        }
    }
}
