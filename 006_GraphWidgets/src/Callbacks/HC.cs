using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Callbacks
{
    /// <summary>
    /// A hint bubble: a small borderless window with a message, shown under a point of the screen or under a
    /// view (a form field that needs attention). One hint is shown at a time; it goes after a few seconds.
    /// </summary>
    public static class HC
    {
        private static readonly TimeSpan ShowFor = TimeSpan.FromSeconds(4);
        private const double Width = 260;
        private const double Height = 44;

        private static NSWindow current;
        private static NSTimer closeTimer;

        /// <summary>The hint shown now, if any.</summary>
        public static NSWindow Current => current;

        /// <summary>The message of the hint shown now, if any.</summary>
        public static string CurrentMessage { get; private set; }

        /// <summary>Shows the message in a hint whose top centre is at the screen point.</summary>
        public static void A(string message, CGPoint screenPoint)
        {
            Close();
            var frame = new CGRect(screenPoint.X - Width / 2, screenPoint.Y - Height, Width, Height);
            var window = new NSWindow(frame, NSWindowStyle.Borderless, NSBackingStore.Buffered, false);
            var label = new NSTextField(new CGRect(8, 8, Width - 16, Height - 16))
            {
                StringValue = message ?? string.Empty,
                Editable = false,
                Bordered = false,
                DrawsBackground = false
            };
            window.ContentView.AddSubview(label);
            window.OrderFront(null);
            current = window;
            CurrentMessage = message;
            closeTimer = NSTimer.CreateScheduledTimer(ShowFor, timer => Close());
        }

        /// <summary>Shows the message in a hint under the view.</summary>
        public static void A(string message, NSView view)
        {
            var screenPoint = CGPoint.Empty;
            if (view?.Window != null)
            {
                var inWindow = view.ConvertRectToView(view.Bounds, null);
                var frame = view.Window.Frame;
                screenPoint = new CGPoint(frame.X + inWindow.GetMidX(), frame.Y + inWindow.Y);
            }
            A(message, screenPoint);
        }

        /// <summary>Closes the hint shown now.</summary>
        public static void Close()
        {
            closeTimer?.Invalidate();
            closeTimer = null;
            current?.OrderOut(null);
            current = null;
            CurrentMessage = null;
        }
    }
}
