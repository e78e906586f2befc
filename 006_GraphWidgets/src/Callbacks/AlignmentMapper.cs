using AppKit;
using Seldevel.Model;

namespace Callbacks
{
    /// <summary>The text alignment of a grid cell for its column's alignment.</summary>
    public static class AlignmentMapper
    {
        public static NSTextAlignment ConvertAlignment(ColumnAlignment alignment)
        {
            switch (alignment)
            {
                case ColumnAlignment.Center:
                    return NSTextAlignment.Center;
                case ColumnAlignment.Right:
                    return NSTextAlignment.Right;
                default:
                    return NSTextAlignment.Left;
            }
        }
    }
}
