/*
 * Creates a buffered window, doc-modal by default, that can always become key and rebuilds its Tab
 * key-view loop automatically.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace Callbacks
{
    public class KeyWindow2 : NSWindow
    {
        public KeyWindow2(CGRect aRect, NSWindowStyle aStyle = NSWindowStyle.DocModal) : base(aRect, aStyle, NSBackingStore.Buffered, false)
        {
            AutorecalculatesKeyViewLoop = true;
        }
        public override bool CanBecomeKeyWindow { get { return true; } }
    }
}
