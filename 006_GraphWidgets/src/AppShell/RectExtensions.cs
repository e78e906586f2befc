/*
 * Converts rectangles between CoreGraphics and SeldevelRect; going from CGRect to SeldevelRect
 * narrows each value to float.
 */
using CoreGraphics;
using Seldevel.Common;

namespace AppShell
{
    public static class RectExtensions
    {
		public static SeldevelRect ToSeldevelRect(this CGRect thisRect) => new SeldevelRect((float)thisRect.X, (float)thisRect.Y, (float)thisRect.Width, (float)thisRect.Height);
		public static CGRect ToCGRect(this SeldevelRect thisRect) => new CGRect(thisRect.X, thisRect.Y, thisRect.Width, thisRect.Height);
    }
}
