// Stand-in for macOS Foundation (the host, not available here): the called members only.
// The main bundle's resources are the `Resources` folder in the application's base directory;
// URLs, strings and data keep their values; the file manager lists real directories.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CoreGraphics;
using CoreText;

namespace Foundation
{
    // An object's Handle is a weak GCHandle to it, so Runtime.GetNSObject finds it again.
    public class NSObject : IDisposable, ObjCRuntime.INativeObject
    {
        private GCHandle handle;

        public virtual IntPtr Handle
        {
            get
            {
                lock (this)
                {
                    if (!handle.IsAllocated)
                        handle = GCHandle.Alloc(this, GCHandleType.Weak);
                    return GCHandle.ToIntPtr(handle);
                }
            }
        }

        // Runs the action on the main thread and waits for it (inline when already there).
        public void InvokeOnMainThread(Action action) => MainLoop.Send(action);

        public virtual string Description => base.ToString();

        // Queues the action for the main thread and returns at once.
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public static void InvokeInBackground(Action action) => System.Threading.ThreadPool.QueueUserWorkItem(_ => action());

        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            lock (values)
                values[key.ToString()] = value;
        }

        public virtual NSObject ValueForKey(NSString key)
        {
            lock (values)
                return values.TryGetValue(key.ToString(), out var v) ? v : null;
        }

        private readonly System.Collections.Generic.Dictionary<string, NSObject> values = new System.Collections.Generic.Dictionary<string, NSObject>();

        public void Dispose()
        {
            Dispose(true);
            lock (this)
            {
                if (handle.IsAllocated)
                    handle.Free();
            }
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

    public partial class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public static implicit operator string(NSString s) => s?.value;

        public override string Description => value;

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

        public string Description => $"The operation couldn't be completed. ({Domain} error {Code}.)";
        public string LocalizedDescription => Description;

        public override string ToString() => Description;
    }

    public class NSUrl : NSObject
    {
        private readonly string absolute;

        public NSUrl(string urlString, NSUrl relativeToUrl)
        {
            absolute = relativeToUrl == null || HasScheme(urlString) ? urlString : Resolve(relativeToUrl.absolute, urlString);
        }

        public NSUrl(string urlString) : this(urlString, null)
        {
        }

        public static NSUrl FromString(string s) => s == null ? null : new NSUrl(s);

        public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl relativeToUrl) => FromPath(path, isDir);

        public static NSUrl FromFilename(string path) => FromPath(path, Directory.Exists(path));

        public string AbsoluteString => absolute;

        public string Scheme
        {
            get
            {
                var colon = absolute.IndexOf(':');
                return colon > 0 && HasScheme(absolute) ? absolute.Substring(0, colon) : null;
            }
        }

        // The host of a URL with an authority ("scheme://host..."), or null.
        public string Host
        {
            get
            {
                var start = absolute.IndexOf("://", StringComparison.Ordinal);
                if (start < 0)
                    return null;
                start += 3;
                var end = absolute.IndexOfAny(new[] { '/', '?', '#' }, start);
                var authority = end < 0 ? absolute.Substring(start) : absolute.Substring(start, end - start);
                var at = authority.LastIndexOf('@');
                if (at >= 0)
                    authority = authority.Substring(at + 1);
                var port = authority.LastIndexOf(':');
                if (port >= 0 && authority.IndexOf(']') < port)
                    authority = authority.Substring(0, port);
                return authority;
            }
        }

        public string Query
        {
            get
            {
                var q = absolute.IndexOf('?');
                if (q < 0)
                    return null;
                var end = absolute.IndexOf('#', q);
                return end < 0 ? absolute.Substring(q + 1) : absolute.Substring(q + 1, end - q - 1);
            }
        }

        public string LastPathComponent => System.IO.Path.GetFileName(Path ?? string.Empty);

        public bool IsFileUrl => absolute.StartsWith("file:", StringComparison.OrdinalIgnoreCase);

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

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

        public static NSData FromFile(string path)
        {
            try
            {
                return new NSData(File.ReadAllBytes(path));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public nuint Length => (nuint)bytes.Length;

        public byte[] ToArray() => (byte[])bytes.Clone();

        public Stream AsStream() => new MemoryStream(bytes, false);

        public bool Save(string file, bool auxiliaryFile)
        {
            try
            {
                File.WriteAllBytes(file, bytes);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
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

        // The application's folder stands for the bundle.
        public string BundlePath => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        public string ExecutablePath => Environment.ProcessPath;

        // With no Info.plist, the identifier is the entry assembly's name.
        public string BundleIdentifier => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;

        // The Info.plist keys, from the entry assembly.
        public NSDictionary InfoDictionary
        {
            get
            {
                var entry = System.Reflection.Assembly.GetEntryAssembly();
                var name = entry?.GetName();
                var version = name?.Version?.ToString() ?? "0.0.0.0";
                var info = new NSMutableDictionary();
                info.Add(new NSString("CFBundleIdentifier"), new NSString(BundleIdentifier ?? string.Empty));
                info.Add(new NSString("CFBundleName"), new NSString(name?.Name ?? string.Empty));
                info.Add(new NSString("CFBundleExecutable"), new NSString(Path.GetFileName(ExecutablePath ?? string.Empty)));
                info.Add(new NSString("CFBundleShortVersionString"), new NSString(version));
                info.Add(new NSString("CFBundleVersion"), new NSString(version));
                return info;
            }
        }

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];

        // The resource's path, or null when there is no such file.
        public string PathForResource(string name, string ofType, string subpath = null)
        {
            var file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType.TrimStart('.');
            var path = string.IsNullOrEmpty(subpath) ? Path.Combine(ResourcePath, file) : Path.Combine(ResourcePath, subpath, file);
            return File.Exists(path) || Directory.Exists(path) ? path : null;
        }
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);

        // Puts the new item in place of the original (a file or a folder), keeping no backup.
        public bool Replace(NSUrl originalItem, NSUrl newItem, string backupItemName, NSFileManagerItemReplacementOptions options, out NSUrl resultingURL, out NSError error)
        {
            var original = originalItem.Path;
            var replacement = newItem.Path;
            try
            {
                if (Directory.Exists(original))
                    Directory.Delete(original, true);
                else if (File.Exists(original))
                    File.Delete(original);
                if (Directory.Exists(replacement))
                    Directory.Move(replacement, original);
                else
                    File.Move(replacement, original);
                resultingURL = originalItem;
                error = null;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                resultingURL = null;
                error = new NSError(NSError.CocoaErrorDomain, 512);
                return false;
            }
        }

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

    // A text and its attributes: CoreText ones, or AppKit ones kept per character range.
    public class NSAttributedString : NSObject
    {
        private readonly CTStringAttributes attributes;
        protected string text;
        protected readonly System.Collections.Generic.List<(NSRange Range, NSString Key, NSObject Value)> runs
            = new System.Collections.Generic.List<(NSRange, NSString, NSObject)>();

        public NSAttributedString(string str, CTStringAttributes attributes)
        {
            text = str ?? string.Empty;
            this.attributes = attributes;
        }

        public NSAttributedString(string str) : this(str, (CTStringAttributes)null)
        {
        }

        public NSAttributedString(string str, NSDictionary attributes) : this(str, (CTStringAttributes)null)
        {
            if (attributes != null)
            {
                foreach (var kv in attributes)
                    runs.Add((new NSRange(0, text.Length), kv.Key as NSString ?? new NSString(kv.Key.ToString()), kv.Value));
            }
        }

        public string Value => text;

        internal System.Collections.Generic.IEnumerable<(NSRange Range, NSString Key, NSObject Value)> Runs => runs;

        public nint Length => text.Length;

        public override string ToString() => text;

        // The value of the attribute at the character, or null.
        public NSObject GetAttribute(NSString key, nint location)
        {
            for (var i = runs.Count - 1; i >= 0; i--)
            {
                var r = runs[i];
                if (r.Key == key && location >= r.Range.Location && location < r.Range.Location + Math.Max((long)r.Range.Length, 1))
                    return r.Value;
            }
            return null;
        }

        internal AppKit.NSFont FontAt(nint location) => GetAttribute(AppKit.NSStringAttributeKey.Font, location) as AppKit.NSFont;

        // Measured with the font set (CoreText or AppKit; 12 points when none is set).
        public CGSize Size
        {
            get
            {
                var nsFont = FontAt(0);
                if (nsFont != null)
                {
                    var lines = text.Split('\n');
                    return new CGSize(lines.Max(l => (double)nsFont.PointSize * 0.5 * l.Length), lines.Length * ((double)nsFont.Ascender - (double)nsFont.Descender));
                }
                var font = attributes?.Font ?? new CTFont(null, 12);
                return new CGSize(font.MeasureWidth(text), font.AscentMetric + font.DescentMetric);
            }
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() : base(string.Empty)
        {
        }

        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public NSMutableAttributedString(string str, NSDictionary attributes) : base(str, attributes)
        {
        }

        public NSMutableAttributedString(string str, CTStringAttributes attributes) : base(str, attributes)
        {
        }

        public NSMutableAttributedString(NSAttributedString other) : base(other?.Value)
        {
            if (other != null)
                runs.AddRange(other.Runs);
        }

        internal event Action Changed;

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            runs.Add((range, attributeName, value));
        }

        public void RemoveAttribute(string name, NSRange range)
        {
            runs.RemoveAll(r => r.Key.ToString() == name && r.Range.Location >= range.Location && r.Range.Location + r.Range.Length <= range.Location + range.Length);
        }

        public void AddAttributes(NSDictionary attrs, NSRange range)
        {
            foreach (var kv in attrs)
                runs.Add((range, kv.Key as NSString ?? new NSString(kv.Key.ToString()), kv.Value));
        }

        public void SetAttributes(NSDictionary attrs, NSRange range)
        {
            runs.RemoveAll(r => r.Range.Location >= range.Location && r.Range.Location + r.Range.Length <= range.Location + range.Length);
            AddAttributes(attrs, range);
        }

        // Takes the other string's text and attributes.
        public void SetString(NSAttributedString attrString)
        {
            text = attrString?.Value ?? string.Empty;
            runs.Clear();
            if (attrString != null)
                runs.AddRange(attrString.Runs);
            Changed?.Invoke();
        }

        public void Append(NSAttributedString attrString)
        {
            var start = text.Length;
            text += attrString.Value;
            foreach (var r in attrString.Runs)
                runs.Add((new NSRange(r.Range.Location + start, r.Range.Length), r.Key, r.Value));
            Changed?.Invoke();
        }

        public void Replace(NSRange range, string newValue)
        {
            text = text.Substring(0, (int)range.Location) + newValue + text.Substring((int)(range.Location + range.Length));
            Changed?.Invoke();
        }

        public void DeleteRange(NSRange range) => Replace(range, string.Empty);

        // Makes the font of the range bold (or the trait asked).
        public void ApplyFontTraits(AppKit.NSFontTraitMask traitMask, NSRange range)
        {
            var font = FontAt(range.Location) ?? AppKit.NSFont.SystemFontOfSize(12);
            AddAttribute(AppKit.NSStringAttributeKey.Font, AppKit.NSFontManager.SharedFontManager.ConvertFont(font, traitMask), range);
        }

        public void BeginEditing() { }

        public void EndEditing() => Changed?.Invoke();
    }
}
