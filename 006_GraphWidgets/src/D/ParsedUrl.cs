using System;
using System.Collections.Generic;
using System.Linq;

namespace D
{
    /// <summary>
    /// A URL sent to the application (GetURL Apple Event, power-up link), taken apart as
    /// scheme://command/action?name=value&amp;...: the command picks the handler (deep link, open
    /// file, zone popup), the action what the deep link does, and the query values are its
    /// arguments (the targets of a host scan).
    /// </summary>
    public class ParsedUrl
    {
        private readonly string url;
        private readonly Uri uri;

        public ParsedUrl(string url)
        {
            this.url = url ?? string.Empty;
            Uri.TryCreate(this.url, UriKind.Absolute, out uri);
        }

        /// <summary>True when the text is an absolute URL with a command.</summary>
        public bool IsValid() => uri != null && !string.IsNullOrEmpty(uri.Host);

        /// <summary>The URL as it was received.</summary>
        public string GetUrl() => url;

        public string URL() => GetUrl();

        public string GetScheme() => uri?.Scheme ?? string.Empty;

        /// <summary>The command: the host part of the URL.</summary>
        public string GetCommand() => uri?.Host ?? string.Empty;

        /// <summary>The action: the first segment of the path, or empty.</summary>
        public string GetAction()
        {
            if (uri == null)
                return string.Empty;
            return uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).FirstOrDefault() ?? string.Empty;
        }

        public string B() => GetAction();

        /// <summary>The query as name and value pairs, unescaped, in order.</summary>
        public IEnumerable<KeyValuePair<string, string>> GetParameters()
        {
            if (uri == null || string.IsNullOrEmpty(uri.Query))
                yield break;
            foreach (var part in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                yield return new KeyValuePair<string, string>(Unescape(name), Unescape(value));
            }
        }

        /// <summary>The targets the link names: every query value, comma-separated lists split.</summary>
        public IEnumerable<string> GetHosts()
        {
            return GetParameters()
                .SelectMany(p => p.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(h => h.Trim())
                .Where(h => h.Length > 0)
                .ToList();
        }

        private static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        public override string ToString() => url;
    }
}
