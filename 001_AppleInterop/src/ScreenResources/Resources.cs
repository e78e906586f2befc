using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ScreenResources
{
    // The application's embedded resources, named by their paths ("folder/name.ext", any case).
    public static class Resources
    {
        private static readonly Assembly assembly = typeof(Resources).Assembly;

        private static string Normalize(string name) => name.Replace('\\', '/').TrimStart('/');

        private static string FindName(string name)
        {
            var key = Normalize(name);
            return assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(Normalize(n), key, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<string> GetResourceEntries(string prefix)
        {
            var key = Normalize(prefix);
            return assembly.GetManifestResourceNames()
                .Where(n => Normalize(n).StartsWith(key, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
        }

        public static Stream GetStream(string name, bool throwIfMissing)
        {
            var found = FindName(name);
            if (found != null)
                return assembly.GetManifestResourceStream(found);
            if (throwIfMissing)
                throw new FileNotFoundException(null, name);
            return null;
        }

        public static byte[] GetBytes(string name, bool throwIfMissing)
        {
            using (var stream = GetStream(name, throwIfMissing))
            {
                if (stream == null)
                    return null;
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        public static string GetString(string name, bool throwIfMissing)
        {
            using (var stream = GetStream(name, throwIfMissing))
            {
                if (stream == null)
                    return null;
                using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }
    }
}
