using System.Net;

namespace Events
{
    public partial class HostInfo
    {
        /// <summary>Takes the address the target's name resolved to (HostScanner); E() returns it from then on.</summary>
        public void A(IPAddress resolved)
        {
            address = resolved;
        }
    }
}
