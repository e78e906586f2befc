using System;
using System.Net;

namespace Targets
{
    /// <summary>
    /// A trace target as typed by a user: "description" or "description=host", where the host
    /// (or the whole text) is a name or an IP address. A() parses; B() is the description, b()
    /// the host name, E() the address (IPAddress.None until resolved).
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TargetInfo
    {
        public const char AliasSeparator = '=';

        public string Description { get; private set; }
        public string HostName { get; private set; }
        public IPAddress Address { get; set; }

        public static TargetInfo A(string target, bool aliasFirst)
        {
            target = (target ?? string.Empty).Trim();
            string description = target;
            string host = target;
            int at = target.IndexOf(AliasSeparator);
            if (at > 0 && at < target.Length - 1)
            {
                string left = target.Substring(0, at).Trim();
                string right = target.Substring(at + 1).Trim();
                description = aliasFirst ? left : right;
                host = aliasFirst ? right : left;
            }
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                address = IPAddress.None;
            return new TargetInfo { Description = description, HostName = host, Address = address };
        }

        public IPAddress E() => Address;

        public string B() => Description;

        public string b() => HostName;

        public override string ToString() => Description == HostName ? HostName : Description + AliasSeparator + HostName;
    }
}
