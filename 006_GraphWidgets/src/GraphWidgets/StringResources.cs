using System;
using System.IO;
using Foundation;

namespace GraphWidgets
{
    /// <summary>
    /// Files of the application bundle's resources folder: resolving a name to its path, and reading a
    /// resource file (null when it is not there, so the embedded resources are asked next).
    /// </summary>
    public class StringResources
    {
        /// <summary>The reader of the bundle's resources folder.</summary>
        public static readonly StringResources Cfr = new StringResources();

        private StringResources()
        {
        }

        /// <summary>The bundle's resources folder.</summary>
        public static string ResourceRoot => NSBundle.MainBundle.ResourcePath ?? AppContext.BaseDirectory;

        /// <summary>The path of a resource (relative names are taken under the resources folder).</summary>
        public static string Resolve(string name)
        {
            if (string.IsNullOrEmpty(name))
                return ResourceRoot;
            return Path.IsPathRooted(name) ? name : Path.Combine(ResourceRoot, name.Replace('\\', '/').TrimStart('/'));
        }

        /// <summary>The path of a resource folder; with create, the folder is made when missing.</summary>
        public static string A(string name, bool create)
        {
            var path = Resolve(name);
            if (create && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The path of a resource data file.</summary>
        public static string D(string name) => Resolve(name);

        public byte[] ReadBytes(string key)
        {
            var path = Existing(key);
            return path == null ? null : File.ReadAllBytes(path);
        }

        public Stream OpenStream(string key)
        {
            var path = Existing(key);
            return path == null ? null : File.OpenRead(path);
        }

        public string ReadText(string key)
        {
            var path = Existing(key);
            return path == null ? null : File.ReadAllText(path);
        }

        private static string Existing(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            var path = Resolve(key);
            return File.Exists(path) ? path : null;
        }
    }
}
