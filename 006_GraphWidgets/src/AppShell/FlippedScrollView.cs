/*
 * A borderless scroll view with a top-left origin (flipped coordinates), an autohiding vertical
 * scroller and no horizontal scroller.
 */
using AppKit;
using CoreGraphics;

namespace AppShell
{
    public class FlippedScrollView : NSScrollView
    {
        public override bool IsFlipped => true;

        public FlippedScrollView()
        {
            HasVerticalScroller = true;
            HasHorizontalScroller = false;
            BorderType = NSBorderType.NoBorder;
            AutohidesScrollers = true;
        }
    }
}
