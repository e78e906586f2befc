using System.Net;
using App.Strings;

namespace A
{
    /// <summary>
    /// Tests and texts for a host's address. An "empty" address (none, any, or missing) stands
    /// for a hop that did not answer.
    /// </summary>
    public static class AddressClassifier
    {
        public static bool IsEmpty(IPAddress address)
        {
            return address == null
                || address.Equals(IPAddress.None)
                || address.Equals(IPAddress.Any)
                || address.Equals(IPAddress.IPv6None)
                || address.Equals(IPAddress.IPv6Any);
        }

        /// <summary>No address to show (the hop did not answer).</summary>
        public static bool IsPrivate(IPAddress address)
        {
            return IsEmpty(address);
        }

        /// <summary>The address needs looking up (there is none yet).</summary>
        public static bool A(IPAddress address)
        {
            return IsEmpty(address);
        }

        /// <summary>A real address (a hop that answered).</summary>
        public static bool a(IPAddress address)
        {
            return !IsEmpty(address);
        }

        public static bool AreEqual(IPAddress first, IPAddress second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return first.Equals(second);
        }

        public static bool A(IPAddress first, IPAddress second)
        {
            return AreEqual(first, second);
        }

        /// <summary>The address as text; the empty-address mark for an empty one.</summary>
        public static string ToText(IPAddress address)
        {
            return IsEmpty(address) ? StringTable.GetString115() : address.ToString();
        }

        public static string ToDisplayString(IPAddress address)
        {
            return ToText(address);
        }

        public static string Describe(IPAddress address)
        {
            return ToText(address);
        }

        public static string C(IPAddress address)
        {
            return ToText(address);
        }
    }
}
