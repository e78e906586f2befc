using System.Net;

namespace Events
{
    /// <summary>
    /// A trace target as the user gave it (the collector's original target): a DNS name or an
    /// address. <see cref="b"/> is the name to resolve (empty when the target is an address);
    /// <see cref="C"/> is the address family the target asks for (any, by default).
    /// </summary>
    public partial class HostInfo
    {
        private readonly string key;
        private readonly string name;
        private IPAddress address;
        private readonly Outcome family;

        private HostInfo(string key, string name, IPAddress address, Outcome family)
        {
            this.key = key;
            this.name = name;
            this.address = address;
            this.family = family;
        }

        /// <summary>Reads a target. With <paramref name="strict"/> an empty target is refused.</summary>
        public static HostInfo Parse(string text, bool strict)
        {
            string target = (text ?? string.Empty).Trim();
            if (strict && target.Length == 0)
                throw new System.ArgumentException(nameof(text));
            if (IPAddress.TryParse(target, out var ip))
            {
                var family = ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? Outcome.Choice2 : Outcome.Choice3;
                return new HostInfo(target, string.Empty, ip, family);
            }
            return new HostInfo(target, target, null, Outcome.Choice1);
        }

        public static HostInfo A(string text, bool strict) => Parse(text, strict);

        /// <summary>The target as stored (the session key).</summary>
        public string GetKey() => key;

        /// <summary>The target's name, or its address when it is one.</summary>
        public string GetName() => name.Length > 0 ? name : key;

        /// <summary>The DNS name to resolve; empty for an address.</summary>
        public string b() => name;

        /// <summary>The address family asked for: Choice2 IPv6 only, Choice3 IPv4 only, Choice1 any.</summary>
        public Outcome C() => family;

        /// <summary>The target's address when it is given as one, else null.</summary>
        public IPAddress E() => address;

        /// <summary>
        /// The target of a session key as a host name: its DNS name (or its address when it is one),
        /// without the root's trailing dot. With <paramref name="strict"/> an empty key is refused.
        /// </summary>
        public static string GetDnsSafeProjectName(string sessionKey, bool strict)
        {
            return Parse(sessionKey, strict).GetName().TrimEnd('.');
        }

        public override string ToString() => key;
    }
}
