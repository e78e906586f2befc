// Stand-in for macOS ImageIO (the host, not available here): the code imports the namespace only.
// An image source reads the file's bytes.
using System;
using Foundation;

namespace ImageIO
{
    public class CGImageSource : IDisposable
    {
        private CGImageSource(NSData data)
        {
            Data = data;
        }

        internal NSData Data { get; }

        public static CGImageSource FromData(NSData data) => data == null ? null : new CGImageSource(data);

        public static CGImageSource FromUrl(NSUrl url) => FromData(NSData.FromUrl(url));

        public nint ImageCount => Data == null ? 0 : 1;

        public void Dispose() { }
    }
}
