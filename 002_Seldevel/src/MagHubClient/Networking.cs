using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CacheEntries;
using MagHubShared;

namespace MagHubClient
{
    /// <summary>
    /// Finds which hub server of a config link can be reached.
    /// </summary>
    public static class Networking
    {
        /// <summary>
        /// Resolves each hub server of the link and connects to its addresses (at most
        /// maxConnectAttempts connections in all). Over TLS the server's certificate must name
        /// matchTarget. Returns the first server that passes; throws when none does.
        /// </summary>
        public static async Task<Uri> LookupDestinationWithCertificateMatchAsync(DnsResolver dnsResolver, MagHubConfigUrl magHubConfigUrl, string matchTarget, int maxConnectAttempts)
        {
            if (magHubConfigUrl == null)
                throw new ArgumentNullException(nameof(magHubConfigUrl));
            int attempts = 0;
            Exception last = null;
            foreach (var server in magHubConfigUrl.MagHubServers)
            {
                IPAddress[] addresses;
                if (IPAddress.TryParse(server.Host, out var literal))
                    addresses = new[] { literal };
                else
                {
                    addresses = (dnsResolver != null ? await dnsResolver.ForwardLookupAsync(server.Host, AddressFamily.InterNetwork) : null)
                        ?? await Dns.GetHostAddressesAsync(server.Host);
                }
                if (addresses.Length == 0)
                {
                    last = new Exception("Could not resolve " + server.Host);
                    continue;
                }

                foreach (var address in addresses)
                {
                    if (attempts++ >= maxConnectAttempts)
                        throw new Exception("Could not reach a hub server: " + last?.Message, last);
                    try
                    {
                        using var client = new TcpClient(address.AddressFamily);
                        var connect = client.ConnectAsync(address, server.Port);
                        if (await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(10))) != connect)
                            throw new TimeoutException($"Timed out connecting to {server.Host} ({address})");
                        await connect;
                        if (magHubConfigUrl.UseTls)
                            await CheckCertificateAsync(client, server.Host, matchTarget);
                        return server;
                    }
                    catch (Exception ex)
                    {
                        last = ex;
                    }
                }
            }
            throw new Exception("Could not reach a hub server: " + last?.Message, last);
        }

        static async Task CheckCertificateAsync(TcpClient client, string host, string matchTarget)
        {
            using var ssl = new SslStream(client.GetStream(), false);
            await ssl.AuthenticateAsClientAsync(host);
            var certificate = new X509Certificate2(ssl.RemoteCertificate);
            if (string.IsNullOrEmpty(matchTarget))
                return;
            string dnsName = certificate.GetNameInfo(X509NameType.DnsName, false) ?? string.Empty;
            bool matches = dnsName.IndexOf(matchTarget, StringComparison.OrdinalIgnoreCase) >= 0
                || certificate.Subject.IndexOf(matchTarget, StringComparison.OrdinalIgnoreCase) >= 0
                || certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>()
                    .SelectMany(e => e.EnumerateDnsNames())
                    .Any(n => n.IndexOf(matchTarget, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!matches)
                throw new Exception($"The certificate of {host} does not name {matchTarget}");
        }
    }
}
