// Stand-in for macOS AppKit (the host, not available here): the called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public partial class NSImage : NSObject
    {
        public NSImage(NSData data)
        {
            Data = data;
        }

        internal NSData Data { get; private set; }
    }

    // The pasteboard keeps what is put on it, in this process only.
    public class NSPasteboard : NSObject
    {
        private readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();
        private string[] types = Array.Empty<string>();
        private nint changeCount;

        public NSPasteboard()
        {
        }

        public static string NSPasteboardTypeString => "public.utf8-plain-text";
        public static string NSStringType => NSPasteboardTypeString;
        public static string NSFilenamesType => "NSFilenamesPboardType";
        public static string NSUrlType => "public.url";
        public static string NSPasteboardTypeFileUrl => "public.file-url";
        public static string NSPasteboardTypePng => "public.png";
        public static string NSPasteboardTypeTIFF => "public.tiff";

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public nint ChangeCount
        {
            get
            {
                lock (values)
                    return changeCount;
            }
        }

        public string[] Types
        {
            get
            {
                lock (values)
                    return (string[])types.Clone();
            }
        }

        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            lock (values)
            {
                types = (string[])newTypes.Clone();
                values.Clear();
                return ++changeCount;
            }
        }

        public nint ClearContents()
        {
            lock (values)
            {
                types = Array.Empty<string>();
                values.Clear();
                return ++changeCount;
            }
        }

        public bool SetStringForType(string str, string type) => Set(type, new NSString(str));

        public bool SetDataForType(NSData data, string type) => Set(type, data);

        public bool SetPropertyListForType(NSObject plist, string type) => Set(type, plist);

        private bool Set(string type, NSObject value)
        {
            lock (values)
            {
                if (Array.IndexOf(types, type) < 0)
                    return false;
                values[type] = value;
                return true;
            }
        }

        // Puts the strings on the pasteboard (a cleared one takes them as its string type).
        public bool WriteObjects(NSObject[] objects)
        {
            lock (values)
            {
                if (types.Length == 0)
                    types = new[] { NSPasteboardTypeString };
            }
            var text = objects?.OfType<NSString>().FirstOrDefault();
            return text != null && SetStringForType(text.ToString(), NSPasteboardTypeString);
        }

        public string GetStringForType(string dataType)
        {
            lock (values)
                return values.TryGetValue(dataType, out var v) ? v?.ToString() : null;
        }

        public NSData GetDataForType(string dataType)
        {
            lock (values)
                return values.TryGetValue(dataType, out var v) ? v as NSData : null;
        }

        public NSObject GetPropertyListForType(string dataType)
        {
            lock (values)
                return values.TryGetValue(dataType, out var v) ? v : null;
        }

        public string GetAvailableTypeFromArray(string[] typesWanted)
        {
            lock (values)
                return typesWanted.FirstOrDefault(t => values.ContainsKey(t));
        }

        // A pasteboard holding file names, as a drag of files from the Finder carries them.
        public static NSPasteboard ForFiles(params string[] paths)
        {
            var board = new NSPasteboard();
            board.DeclareTypes(new[] { NSFilenamesType }, null);
            board.SetPropertyListForType(NSArray.FromStrings(paths), NSFilenamesType);
            return board;
        }
    }
}
