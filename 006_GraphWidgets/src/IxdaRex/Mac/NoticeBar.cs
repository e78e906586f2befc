using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The strip above a trace grid that shows a notice (TraceGridView.ShowNoticeBar / HideNoticeBar). It starts
    /// hidden and transparent; the grid view animates it in and out.
    /// </summary>
    public class NoticeBar : NSView
    {
        private readonly NSTextField label;

        public NoticeBar() : this(new CGRect(0, 0, 400, 26))
        {
        }

        public NoticeBar(CGRect frame) : base(frame)
        {
            label = NSTextField.CreateLabel(string.Empty);
            label.Frame = new CGRect(8, 4, frame.Width - 16, frame.Height - 8);
            label.AutoresizingMask = NSViewResizingMask.WidthSizable;
            AddSubview(label);
            Hidden = true;
            AlphaValue = 0;
        }

        public override bool IsFlipped => true;

        /// <summary>The notice shown.</summary>
        public string Value
        {
            get => label.StringValue;
            set => label.StringValue = value ?? string.Empty;
        }
    }
}
