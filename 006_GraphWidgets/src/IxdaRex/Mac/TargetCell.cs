using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The cell of the target field: a single-line, scrollable, editable text cell whose text starts right of the
    /// field's label (the label covers the first 60 points).
    /// </summary>
    public class TargetCell : NSTextFieldCell
    {
        public const float LabelWidth = 60f;

        public TargetCell()
        {
            Editable = true;
            Selectable = true;
            Bezeled = true;
            UsesSingleLineMode = true;
            Wraps = false;
            Scrollable = true;
        }

        /// <summary>The part of the field's frame the text is drawn and edited in.</summary>
        public CGRect TextRect(CGRect bounds) => new CGRect(bounds.X + LabelWidth, bounds.Y, bounds.Width - LabelWidth, bounds.Height);
    }
}
