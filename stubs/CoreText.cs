// Stand-in for macOS CoreText (the host, not available here): the called members only.
// A font's metrics are fixed proportions of its size; drawing a line does nothing.
using System;
using CoreGraphics;

namespace CoreText
{
    public class CTFont
    {
        public CTFont(string name, nfloat size)
        {
            FamilyName = name;
            Size = size;
        }

        public string FamilyName { get; }
        public nfloat Size { get; }

        public nfloat AscentMetric => Size * 0.77f;
        public nfloat DescentMetric => Size * 0.23f;
        public nfloat CapHeightMetric => Size * 0.72f;
        public nfloat XHeightMetric => Size * 0.52f;
        public CGRect BoundingBox => new CGRect(0, -DescentMetric, Size, AscentMetric + DescentMetric);

        // The typographic width of a text: an average advance of half the size per character.
        internal nfloat MeasureWidth(string text) => Size * 0.5f * (text?.Length ?? 0);
    }

    public class CTStringAttributes
    {
        public CTFont Font { get; set; }
        public CGColor ForegroundColor { get; set; }
    }

    public class CTLine : IDisposable
    {
        public CTLine(Foundation.NSAttributedString text)
        {
            Text = text;
        }

        public Foundation.NSAttributedString Text { get; }

        public void Draw(CGContext context) { }

        public void Dispose() { }
    }
}
