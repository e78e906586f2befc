using System;
using System.Collections.Generic;
using System.Linq;
using MagHubShared.Data_Transfer_Objects;

namespace MagHubShared
{
    /// <summary>
    /// A client's hub configuration in one link:
    /// <c>maghub://UNIQUE_ID:KEY@host[:port]/MODE[?servers=host2:port,host3&amp;tls=0]</c>.
    /// MODE is magneto, sentinel, integrated, integrated-client or activate (an activation token
    /// in place of the key). The hub servers are the link's host followed by the listed ones;
    /// tls=0 makes the client use http/ws instead of https/wss. The link is a setting, so the
    /// hub's address is never fixed in the program.
    /// </summary>
    public sealed class MagHubConfigUrl : IEquatable<MagHubConfigUrl>
    {
        public const string Scheme = "maghub";

        static readonly (string Name, MagHubConfigMode Mode)[] modeNames =
        {
            ("magneto", MagHubConfigMode.Magneto),
            ("sentinel", MagHubConfigMode.CerebroSentinel),
            ("integrated", MagHubConfigMode.IntegratedBoth),
            ("integrated-client", MagHubConfigMode.IntegratedClient),
            ("activate", MagHubConfigMode.Magneto),
        };

        public string OriginalUrl { get; private set; }

        public MagHubConfigMode Mode { get; private set; }

        public bool IsActivation { get; private set; }

        public string UniqueID { get; private set; }

        /// <summary>The client's key, or the activation token of an activation link.</summary>
        public string Key { get; private set; }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public bool UseTls { get; private set; }

        public List<Uri> MagHubServers { get; private set; }

        public static bool TryParse(string url, out MagHubConfigUrl config)
        {
            config = null;
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                return false;
            if (!string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(uri.Host))
                return false;

            var userInfo = Uri.UnescapeDataString(uri.UserInfo ?? string.Empty).Split(new[] { ':' }, 2);
            if (userInfo.Length != 2 || userInfo[0].Length == 0 || userInfo[1].Length == 0)
                return false;

            string modeName = uri.AbsolutePath.Trim('/').ToLowerInvariant();
            int found = Array.FindIndex(modeNames, m => m.Name == modeName);
            if (found < 0)
                return false;

            var query = ParseQuery(uri.Query);
            bool useTls = !(query.TryGetValue("tls", out var tls) && (tls == "0" || string.Equals(tls, "false", StringComparison.OrdinalIgnoreCase)));
            int defaultPort = useTls ? 443 : 80;
            int port = uri.IsDefaultPort || uri.Port <= 0 ? defaultPort : uri.Port;
            string httpScheme = useTls ? "https" : "http";

            var servers = new List<Uri> { new UriBuilder(httpScheme, uri.Host, port).Uri };
            if (query.TryGetValue("servers", out var extra))
            {
                foreach (var server in extra.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!Uri.TryCreate(httpScheme + "://" + server.Trim(), UriKind.Absolute, out var serverUri))
                        return false;
                    servers.Add(new UriBuilder(httpScheme, serverUri.Host, serverUri.IsDefaultPort ? defaultPort : serverUri.Port).Uri);
                }
            }

            config = new MagHubConfigUrl
            {
                OriginalUrl = url.Trim(),
                Mode = modeNames[found].Mode,
                IsActivation = modeNames[found].Name == "activate",
                UniqueID = userInfo[0],
                Key = userInfo[1],
                Host = uri.Host,
                Port = port,
                UseTls = useTls,
                MagHubServers = servers,
            };
            return true;
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// The link of a client with the given role and credentials on these hub servers.
        /// </summary>
        public static string Build(MagHubConfigMode mode, string uniqueID, string key, IList<Uri> servers, bool useTls)
        {
            if (servers == null || servers.Count == 0)
                throw new ArgumentException("No hub server", nameof(servers));
            int found = Array.FindIndex(modeNames, m => m.Mode == mode);
            if (found < 0)
                throw new ArgumentException("No link for mode " + mode, nameof(mode));
            string HostPort(Uri server) => server.IsDefaultPort ? server.Host : server.Host + ":" + server.Port;
            var link = new System.Text.StringBuilder();
            link.Append(Scheme).Append("://")
                .Append(Uri.EscapeDataString(uniqueID)).Append(':').Append(Uri.EscapeDataString(key)).Append('@')
                .Append(HostPort(servers[0])).Append('/').Append(modeNames[found].Name);
            var query = new List<string>();
            if (!useTls)
                query.Add("tls=0");
            if (servers.Count > 1)
                query.Add("servers=" + string.Join(",", servers.Skip(1).Select(HostPort)));
            if (query.Count > 0)
                link.Append('?').Append(string.Join("&", query));
            return link.ToString();
        }

        /// <summary>This link with other credentials and role, on the same hub servers.</summary>
        public string WithCredentials(MagHubConfigMode mode, string uniqueID, string key)
        {
            return Build(mode, uniqueID, key, MagHubServers, UseTls);
        }

        /// <summary>
        /// True for a link that configures (or activates) a Magneto.
        /// </summary>
        public static bool IsMagnetoConfigOrActivationUrl(string url)
        {
            return TryParse(url, out var config)
                && (config.IsActivation || config.Mode == MagHubConfigMode.Magneto || config.Mode == MagHubConfigMode.IntegratedBoth);
        }

        public bool Equals(MagHubConfigUrl other)
        {
            return other is not null
                && Mode == other.Mode && IsActivation == other.IsActivation
                && UniqueID == other.UniqueID && Key == other.Key
                && UseTls == other.UseTls
                && MagHubServers.SequenceEqual(other.MagHubServers);
        }

        public override bool Equals(object obj) => Equals(obj as MagHubConfigUrl);

        public override int GetHashCode() => HashCode.Combine(Mode, UniqueID, Key, Host, Port);

        public static bool operator ==(MagHubConfigUrl a, MagHubConfigUrl b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(MagHubConfigUrl a, MagHubConfigUrl b) => !(a == b);

        public override string ToString() => OriginalUrl;
    }
}
