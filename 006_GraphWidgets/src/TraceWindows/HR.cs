using AppKit;
using Foundation;

namespace TraceWindows
{
    /// <summary>Text helpers of the grid cells.</summary>
    public static class HR
    {
        /// <summary>Colours all of <paramref name="text"/> with <paramref name="color"/>.</summary>
        public static void A(NSMutableAttributedString text, NSColor color)
        {
            if (text == null || color == null)
                return;
            text.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, text.Length));
        }
    }
}
