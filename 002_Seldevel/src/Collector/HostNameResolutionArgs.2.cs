using System.Net;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The rest of a host-name resolution event: the host's address and names as IHost gives them,
    /// and the collector the host belongs to.
    /// </summary>
    public partial class HostNameResolutionArgs
    {
        private IPAddress address = IPAddress.None;
        private string collectorId;

        /// <summary>Takes the address and (when it has them) the collector of the resolved host.</summary>
        private void Assign(IHost host)
        {
            address = host.IPAddress ?? IPAddress.None;
        }

        public string CollectorID
        {
            get => collectorId;
            set => collectorId = value;
        }

        IPAddress IHost.IPAddress
        {
            get => address;
            set => address = value ?? IPAddress.None;
        }

        /// <summary>The alias, else the host name, else the address.</summary>
        public string PreferredName
        {
            get
            {
                if (!string.IsNullOrEmpty(AliasName())) return AliasName();
                if (!string.IsNullOrEmpty(HostName())) return HostName();
                return IsEmpty() ? string.Empty : address.ToString();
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
                string text = address.ToString();
                return name == text ? text : name + " (" + text + ")";
            }
        }

        public string ToText() => FullDisplayName;

        public bool IsEmpty() => address == null || address.Equals(IPAddress.None) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6None);
    }
}
