// Stand-in for macOS AppKit (the host, not available here): the called members only.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSImage : NSObject
    {
        public NSImage(NSData data)
        {
            Data = data;
        }

        internal NSData Data { get; }
    }

    // The pasteboard keeps what is put on it, in this process only.
    public class NSPasteboard : NSObject
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private string[] types = Array.Empty<string>();
        private nint changeCount;

        public static string NSPasteboardTypeString => "public.utf8-plain-text";

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            lock (strings)
            {
                types = (string[])newTypes.Clone();
                strings.Clear();
                return ++changeCount;
            }
        }

        public bool SetStringForType(string str, string type)
        {
            lock (strings)
            {
                if (Array.IndexOf(types, type) < 0)
                    return false;
                strings[type] = str;
                return true;
            }
        }
    }
}
