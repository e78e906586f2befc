using System.Collections.Generic;
using System.Net;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// A host of a trace (the target or a hop): its id within the trace, address, names and
    /// custom labels. Not the same as CacheEntries.HostEntry (name, address, port) or the
    /// per-host record of a trace file (Seldevel.ImportExport.HostEntry).
    /// </summary>
    public partial class HostEntry : IHost
    {
        public HostEntry()
        {
            IPAddress = IPAddress.None;
        }

        public HostEntry(string hostName, IPAddress address, string dnsName)
        {
            HostName = hostName;
            IPAddress = address ?? IPAddress.None;
            DnsName = dnsName;
        }

        public HostEntry(int hostID, string hostName, IPAddress address, string dnsName) : this(hostName, address, dnsName)
        {
            HostID = hostID;
        }

        public HostEntry(int hostID, string hostName, IPAddress address, Dictionary<string, string> customLabels) : this(hostName, address, (string)null)
        {
            HostID = hostID;
            CustomLabels = customLabels;
        }

        public int HostID { get; set; }

        public IPAddress IPAddress { get; set; }

        /// <summary>The name the host was given or resolved to.</summary>
        public string HostName { get; set; }

        /// <summary>The name a user gave the host.</summary>
        public string AliasName { get; set; }

        /// <summary>The name found by reverse DNS.</summary>
        public string DnsName { get; set; }

        public Dictionary<string, string> CustomLabels { get; set; }

        /// <summary>The alias, else the host name, else the DNS name, else the address.</summary>
        public string PreferredName
        {
            get
            {
                if (!string.IsNullOrEmpty(AliasName)) return AliasName;
                if (!string.IsNullOrEmpty(HostName)) return HostName;
                if (!string.IsNullOrEmpty(DnsName)) return DnsName;
                return IsEmpty() ? string.Empty : IPAddress.ToString();
            }
        }

        public string FullDisplayName
        {
            get
            {
                string name = PreferredName;
                if (IsEmpty())
                {
                    return name;
                }
                string address = IPAddress.ToString();
                return name == address ? address : name + " (" + address + ")";
            }
        }

        public string ToText()
        {
            return FullDisplayName;
        }

        /// <summary>The empty host: a hop that did not answer.</summary>
        public bool IsEmpty()
        {
            return IPAddress == null || IPAddress.Equals(IPAddress.None) || IPAddress.Equals(IPAddress.Any) || IPAddress.Equals(IPAddress.IPv6None);
        }

        /// <summary>The host has this address.</summary>
        public bool A(IPAddress address)
        {
            return address != null && IPAddress != null && IPAddress.Equals(address);
        }

        /// <summary>The host's id (the key its records are filed under).</summary>
        public long a()
        {
            return HostID;
        }

        /// <summary>The same host: the same id, or (for hosts not yet numbered) the same address.</summary>
        public bool IsSameHost(IHost other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (HostID != 0 && other.HostID != 0)
            {
                return HostID == other.HostID;
            }
            return other is HostEntry entry && A(entry.IPAddress);
        }

        public override string ToString()
        {
            return FullDisplayName;
        }
    }
}
