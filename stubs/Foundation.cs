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
            var sb = new StringBuilder();
            foreach (var b in GetEncoding(encoding).GetBytes(value))
            {
                var c = (char)b;
                if (b < 0x80 && (char.IsAsciiLetterOrDigit(c) || "-._~/!$&'()*+,;=:@".IndexOf(c) >= 0))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return new NSString(sb.ToString());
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
        private readonly Uri uri;

        public NSUrl(string urlString, NSUrl relativeToUrl)
        {
            uri = relativeToUrl == null ? new Uri(urlString) : new Uri(relativeToUrl.uri, urlString);
        }

        private NSUrl(Uri uri)
        {
            this.uri = uri;
        }

        // A file URL; a directory's ends in '/', so relative URLs resolve inside it.
        internal static NSUrl FromPath(string path, bool isDirectory)
        {
            var full = System.IO.Path.GetFullPath(path);
            if (isDirectory && !System.IO.Path.EndsInDirectorySeparator(full))
                full += System.IO.Path.DirectorySeparatorChar;
            return new NSUrl(new Uri(full));
        }

        public string Path
        {
            get
            {
                if (!uri.IsFile)
                    return Uri.UnescapeDataString(uri.AbsolutePath);
                var local = uri.LocalPath;
                return local.Length > 1 ? System.IO.Path.TrimEndingDirectorySeparator(local) : local;
            }
        }

        public override string ToString() => uri.AbsoluteUri;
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
