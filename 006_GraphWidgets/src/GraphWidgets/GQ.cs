using System;
using AppKit;
using Foundation;

namespace GraphWidgets
{
    /// <summary>Screenshots of the application's windows for exception reports: the window's content as PNG.</summary>
    public static class GQ
    {
        /// <summary>The window's content view drawn into a bitmap, as PNG bytes; null when it has no content.</summary>
        public static byte[] A(NSWindow window)
        {
            var view = window?.ContentView;
            if (view == null || view.Bounds.Width <= 0 || view.Bounds.Height <= 0)
                return null;
            var bitmap = view.BitmapImageRepForCachingDisplayInRect(view.Bounds);
            if (bitmap == null)
                return null;
            view.CacheDisplay(view.Bounds, bitmap);
            var png = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
            return png?.ToArray();
        }
    }
}
