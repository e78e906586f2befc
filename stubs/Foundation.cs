// Stand-in for macOS Foundation (the host, not available here): the called members only.
// The main bundle's resources are the `Resources` folder in the application's base directory;
// URLs, strings and data keep their values; the file manager lists real directories.
using System;
using System.IO;
using System.Linq;
using System.Text;
using CoreGraphics;
using CoreText;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public enum NSStringEncoding : ulong
    {
        UTF8 = 4,
    }

    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public static explicit operator string(NSString s) => s?.value;

        public override string ToString() => value;

        public static NSString FromData(NSData data, NSStringEncoding encoding)
        {
            if (data == null)
                return null;
            return new NSString(GetEncoding(encoding).GetString(data.ToArray()));
        }

        // Percent-escapes every character that may not stand in a URL as it is; '/' is kept.
        public NSString CreateStringByAddingPercentEscapes(NSStringEncoding encoding)
        {
            return new NSString(Escape(value, GetEncoding(encoding)));
        }

        internal static string Escape(string text, Encoding encoding)
        {
            var sb = new StringBuilder();
            foreach (var b in encoding.GetBytes(text))
            {
                var c = (char)b;
                if (b < 0x80 && (char.IsAsciiLetterOrDigit(c) || "-._~/!$&'()*+,;=:@".IndexOf(c) >= 0))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        private static Encoding GetEncoding(NSStringEncoding encoding)
        {
            if (encoding != NSStringEncoding.UTF8)
                throw new ArgumentOutOfRangeException(nameof(encoding));
            return new UTF8Encoding(false);
        }
    }

    public class NSError : NSObject
    {
        public const string CocoaErrorDomain = "NSCocoaErrorDomain";

        public NSError(string domain, nint code)
        {
            Domain = domain;
            Code = code;
        }

        public string Domain { get; }
        public nint Code { get; }
    }

    public class NSUrl : NSObject
    {
        private readonly string absolute;

        public NSUrl(string urlString, NSUrl relativeToUrl)
        {
            absolute = relativeToUrl == null || HasScheme(urlString) ? urlString : Resolve(relativeToUrl.absolute, urlString);
        }

        private NSUrl(string absolute)
        {
            this.absolute = absolute;
        }

        // A file URL; a folder's ends in '/', so relative URLs resolve inside it.
        internal static NSUrl FromPath(string path, bool isDirectory)
        {
            var full = System.IO.Path.GetFullPath(path).Replace(System.IO.Path.DirectorySeparatorChar, '/');
            if (!full.StartsWith("/"))
                full = "/" + full;
            if (isDirectory && !full.EndsWith("/"))
                full += "/";
            return new NSUrl("file://" + NSString.Escape(full, Encoding.UTF8));
        }

        private static bool HasScheme(string url)
        {
            var colon = url.IndexOf(':');
            return colon > 0 && char.IsAsciiLetter(url[0])
                && url.Take(colon).All(c => char.IsAsciiLetterOrDigit(c) || c == '+' || c == '-' || c == '.');
        }

        private static string Resolve(string baseUrl, string relative)
        {
            var end = baseUrl.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
                baseUrl = baseUrl.Substring(0, end);
            var authorityEnd = baseUrl.IndexOf('/', baseUrl.IndexOf("://", StringComparison.Ordinal) + 3);
            if (relative.StartsWith("/"))
                return (authorityEnd < 0 ? baseUrl : baseUrl.Substring(0, authorityEnd)) + relative;
            return baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1) + relative;
        }

        // The unescaped path, with no trailing '/'.
        public string Path
        {
            get
            {
                var scheme = absolute.IndexOf("://", StringComparison.Ordinal);
                var start = scheme < 0 ? absolute.IndexOf(':') + 1 : absolute.IndexOf('/', scheme + 3);
                if (start < 0)
                    return null;
                var end = absolute.IndexOfAny(new[] { '?', '#' }, start);
                var path = Uri.UnescapeDataString(end < 0 ? absolute.Substring(start) : absolute.Substring(start, end - start));
                if (OperatingSystem.IsWindows() && path.Length > 2 && path[0] == '/' && path[2] == ':')
                    path = path.Substring(1);
                return path.Length > 1 ? path.TrimEnd('/') : path;
            }
        }

        public override string ToString() => absolute;
    }

    public class NSData : NSObject
    {
        private readonly byte[] bytes;

        private NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        // The file's bytes, or null when it can't be read.
        public static NSData FromUrl(NSUrl url)
        {
            try
            {
                return new NSData(File.ReadAllBytes(url.Path));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public byte[] ToArray() => (byte[])bytes.Clone();
    }

    public class NSBundle : NSObject
    {
        private static readonly Lazy<NSBundle> mainBundle = new Lazy<NSBundle>(
            () => new NSBundle(Path.Combine(AppContext.BaseDirectory, "Resources")));

        private NSBundle(string resourcePath)
        {
            // A bundle always has its resources folder.
            try
            {
                Directory.CreateDirectory(resourcePath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
            ResourcePath = resourcePath;
        }

        public static NSBundle MainBundle => mainBundle.Value;

        public string ResourcePath { get; }

        public NSUrl ResourceUrl => NSUrl.FromPath(ResourcePath, true);
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        // Every file and folder below path, as paths relative to it with '/' between names;
        // null, with an error, when path is no readable folder.
        public string[] GetDirectoryContentRecursive(string path, out NSError error)
        {
            try
            {
                var list = Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories)
                    .Select(e => System.IO.Path.GetRelativePath(path, e).Replace(System.IO.Path.DirectorySeparatorChar, '/'))
                    .ToArray();
                error = null;
                return list;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                error = new NSError(NSError.CocoaErrorDomain, 260);
                return null;
            }
        }
    }

    public class NSAttributedString : NSObject
    {
        private readonly CTStringAttributes attributes;

        public NSAttributedString(string str, CTStringAttributes attributes)
        {
            Value = str;
            this.attributes = attributes;
        }

        public string Value { get; }

        // Measured with the attributes' font (12 points when none is set).
        public CGSize Size
        {
            get
            {
                var font = attributes?.Font ?? new CTFont(null, 12);
                return new CGSize(font.MeasureWidth(Value), font.AscentMetric + font.DescentMetric);
            }
        }
    }
}
