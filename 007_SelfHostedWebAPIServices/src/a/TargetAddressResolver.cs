using System.Net;
using System.Threading.Tasks;
using Resolvers;
using Targets;

namespace a
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class TargetAddressResolver
    {
        /// <summary>Resolves the target's host name (IPAddress.None when it does not resolve) and keeps the result on it.</summary>
        public static async Task<IPAddress> a(ServiceResolver resolver, TargetInfo target)
        {
            IPAddress address = await (resolver ?? new ServiceResolver()).ResolveAsync(target.b());
            target.Address = address;
            return address;
        }
    }
}
