/*
 * Measures and draws single lines of text with one Core Text font. The constructor caches the
 * font's metrics and the width of one measured string. Every measurement and draw goes through the
 * same attribute set, so sizes and drawn glyphs use the same font. Drawing flips the graphics
 * context to suit Core Text and restores it afterwards. A static flag shared by all instances
 * decides whether antialiasing and font smoothing are switched on before each draw.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using CG = CoreGraphics;
using CT = CoreText;
using Foundation;

namespace Apple.Interop
{
    public class TextMeasurer
    {
        /// <summary>
        /// Default drawing color (black). Each draw that passes no color reads it again, so
        /// SetColor affects later draws without rebuilding the attributes.
        /// </summary>
        private CG.CGColor color = new CG.CGColor(0, 0, 0);
        private nfloat descent;
        private nfloat capHeight;
        private nfloat xHeight;
        private nfloat lineHeight;
        private nfloat boundingHeight;
        private nfloat spaceWidth;

        private CT.CTFont font;

        private CT.CTStringAttributes attributes;

        public CG.CGColor GetColor()
        {
            return color;
        }

        public void SetColor(CG.CGColor e)
        {
            color = e;
            return;
        }

        public nfloat GetDescent()
        {
            return descent;
        }

        private void SetDescent(nfloat e)
        {
            descent = e;
            return;
        }

        public nfloat GetCapHeight()
        {
            return capHeight;
        }

        private void SetCapHeight(nfloat e)
        {
            capHeight = e;
            return;
        }

        public nfloat GetXHeight()
        {
            return xHeight;
        }

        private void SetXHeight(nfloat e)
        {
            xHeight = e;
            return;
        }

        public nfloat GetLineHeight()
        {
            return lineHeight;
        }

        private void SetLineHeight(nfloat e)
        {
            lineHeight = e;
            return;
        }

        public nfloat GetBoundingHeight()
        {
            return boundingHeight;
        }

        private void SetBoundingHeight(nfloat e)
        {
            boundingHeight = e;
            return;
        }

        public nfloat GetSpaceWidth()
        {
            return spaceWidth;
        }

        private void SetSpaceWidth(nfloat e)
        {
            spaceWidth = e;
            return;
        }

        public TextMeasurer(CT.CTFont e)
        {
            font = e;

            SetDescent(font.DescentMetric);
            SetCapHeight(font.CapHeightMetric);
            SetXHeight(font.XHeightMetric);
            // Taking the absolute difference keeps the height non-negative whatever sign descent
            // carries; for example, ascent 12 and descent 3 give 9.
            SetLineHeight(NMath.Abs(font.AscentMetric - font.DescentMetric));
            SetBoundingHeight(font.BoundingBox.Height);

            // Shared by MeasureSize and the draw methods. It must exist before the width
            // measurement below, which reads it.
            attributes = new CT.CTStringAttributes {
                Font = font, ForegroundColor = GetColor()
            };

            SetSpaceWidth(MeasureSize(Native.StringTable.GetString7()).Width);
        }

        public CG.CGSize MeasureSize(string e)
        {
            return new NSAttributedString(e, attributes).Size;
        }

        public nfloat MeasureWidth(string e)
        {
            return MeasureSize(e).Width;
        }

        public double MeasureWidthValue(string e)
        {
            return MeasureSize(e).Width;
        }


        /// <summary>
        /// Passes the cached x-height as the vertical offset that DrawLeftAligned adds to h.
        /// </summary>
        public void DrawRightAligned(CG.CGContext e, string f, nfloat g, nfloat h, CG.CGColor i = null)
        {
            DrawRightAligned(e, f, g, h, GetXHeight(), i);
        }

        /// <summary>
        /// Moves the start left by the measured width so that the text ends at g; for example, g =
        /// 100 and a width of 30 start the line at 70.
        /// </summary>
        public void DrawRightAligned(CG.CGContext e, string f, nfloat g, nfloat h, nfloat i, CG.CGColor k = null)
        {
            nfloat l = MeasureSize(f).Width;
            DrawLeftAligned(e, f, g - l, h, i, k);
        }

        public void DrawLeftAligned(CG.CGContext e, string f, nfloat g, nfloat h, CG.CGColor i = null)
        {
            DrawLeftAligned(e, f, g, h, GetXHeight(), i);
        }

        public void DrawLeftAligned(CG.CGContext e, string f, nfloat g, nfloat h, nfloat i, CG.CGColor k = null)
        {
            e.SaveState();
            // Moves the origin to (g, h + i), then flips the y axis, because Core Text lays glyphs
            // out with y growing upward. Resetting the text matrix keeps a transform left by
            // earlier text drawing in this context from shifting the line.
            e.TranslateCTM(g, h + i);
            e.ScaleCTM(1, -1);
            e.TextMatrix = CG.CGAffineTransform.MakeIdentity();
            // Writes into the shared attributes, so an explicit color k stays there until the next
            // draw sets the color again. Measured sizes do not depend on it.
            attributes.ForegroundColor = k ?? GetColor();
            NSAttributedString aa = new NSAttributedString(f, attributes);
            // Only switches these settings on. When the flag is off, the context's current
            // settings are left as they are, and RestoreState undoes either case.
            if (GetFontSmoothing()) {
                e.SetAllowsAntialiasing(true);
                e.SetShouldAntialias(true);
                e.SetAllowsFontSmoothing(true);
                e.SetShouldSmoothFonts(true);
            }

            // The CTLine is built from the attributed string and disposed as soon as it has drawn.
            using (CT.CTLine l = new CT.CTLine(aa)) l.Draw(e);
            e.RestoreState();
        }

        /// <summary>
        /// Static, so one setting applies to every TextMeasurer at once.
        /// </summary>
        private static bool fontSmoothing;

        public static bool GetFontSmoothing()
        {
            return fontSmoothing;
        }

        public static void SetFontSmoothing(bool e)
        {
            fontSmoothing = e;
            return;
        }
    }
}
