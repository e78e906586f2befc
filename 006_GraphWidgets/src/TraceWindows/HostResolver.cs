using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Apple.Interop;
using Events;

namespace TraceWindows
{
    /// <summary>Finds the address to trace for a target the user typed (an address, or a name looked up in DNS).</summary>
    public static class HostResolver
    {
        /// <summary>
        /// The target's address: the address itself, or the first address DNS gives for its name in
        /// the family the target asks for. An empty target or a name without addresses is a
        /// <see cref="TraceTargetException"/>.
        /// </summary>
        public static async Task<IPAddress> ResolveAddressAsync(AsyncDnsResolver resolver, HostInfo target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            var address = target.E();
            if (address != null)
                return address;
            string name = target.b();
            if (string.IsNullOrWhiteSpace(name))
                throw new TraceTargetException(target.GetKey());
            var family = FamilyOf(target.C());
            IPAddress[] found;
            try
            {
                found = resolver != null
                    ? await resolver.ForwardLookupAsync(name, family)
                    : await Dns.GetHostAddressesAsync(name);
            }
            catch (SocketException e)
            {
                throw new TraceTargetException(name, e);
            }
            var first = found?.FirstOrDefault(a => family == AddressFamily.Unspecified || a.AddressFamily == family);
            if (first == null)
                throw new TraceTargetException(name);
            return first;
        }

        private static AddressFamily FamilyOf(Outcome choice)
        {
            switch (choice)
            {
                case Outcome.Choice2:
                    return AddressFamily.InterNetworkV6;
                case Outcome.Choice3:
                    return AddressFamily.InterNetwork;
                default:
                    return AddressFamily.Unspecified;
            }
        }
    }

    /// <summary>A target that can't be traced (empty, or a name with no address); its message is the target.</summary>
    public class TraceTargetException : Exception
    {
        public TraceTargetException(string target) : base(target ?? string.Empty) { Target = target; }

        public TraceTargetException(string target, Exception inner) : base(target ?? string.Empty, inner) { Target = target; }

        public string Target { get; }
    }

    /// <summary>A target text that can't be read as a trace target.</summary>
    public class ScanException : Exception
    {
        public ScanException(string message) : base(message) { }

        public ScanException(string message, Exception inner) : base(message, inner) { }
    }
}
