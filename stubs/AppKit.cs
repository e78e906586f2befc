// Stand-in for macOS AppKit (the host, not available here): the called members only.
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
}
