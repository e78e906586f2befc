/*
 * Plain holder of a host name, IP address and port, each read and set through same-named method
 * pairs; the full constructor sets all three through those setters.
 */
using System.Net;

namespace CacheEntries
{
    public class HostEntry
    {
        private string hostName;
        private IPAddress address;
        /// <summary>
        /// The port is stored as a byte, so only values 0 to 255 fit.
        /// </summary>
        private byte port;
        public string HostName()
        {
            return hostName;
        }
        public void HostName(string f)
        {
            hostName = f;
        }
        public IPAddress Address()
        {
            return address;
        }
        public void Address(IPAddress f)
        {
            address = f;
        }

        public byte Port()
        {
            return port;
        }

        public void Port(byte f)
        {
            port = f;
        }
        public HostEntry(string f, IPAddress g, byte h)
        {
            HostName(f);
            Address(g);
            Port(h);
        }
        public HostEntry() { }
    }
}
