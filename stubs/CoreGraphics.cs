// Stand-in for macOS CoreGraphics (the host, not available here): the called members only.
// Geometry and colours keep their values; a CGPath keeps its elements; drawing on a CGContext does nothing.
using System;
using System.Collections.Generic;

namespace CoreGraphics
{
    public partial struct CGPoint
    {
        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
    }

    public partial struct CGSize
    {
        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public partial struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }

        // A copy moved in by dx, dy on every side (a negative amount grows it).
        public CGRect Inset(nfloat dx, nfloat dy)
        {
            return new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
        }
    }

    public struct CGAffineTransform
    {
        public nfloat xx;
        public nfloat yx;
        public nfloat xy;
        public nfloat yy;
        public nfloat x0;
        public nfloat y0;

        public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
        {
            this.xx = xx;
            this.yx = yx;
            this.xy = xy;
            this.yy = yy;
            this.x0 = x0;
            this.y0 = y0;
        }

        public static CGAffineTransform MakeIdentity()
        {
            return new CGAffineTransform(1, 0, 0, 1, 0, 0);
        }
    }

    public class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1)
        {
        }

        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Components = new[] { red, green, blue, alpha };
        }

        public nfloat[] Components { get; }
        public nfloat Alpha => Components[3];
    }

    public enum CGPathDrawingMode
    {
        Stroke = 2,
    }

    public enum CGPathElementType
    {
        MoveToPoint = 0,
        AddLineToPoint = 1,
    }

    public class CGPath
    {
        private readonly List<(CGPathElementType Type, CGPoint Point)> elements = new List<(CGPathElementType, CGPoint)>();

        public IReadOnlyList<(CGPathElementType Type, CGPoint Point)> Elements => elements;

        public void MoveToPoint(CGPoint point) => elements.Add((CGPathElementType.MoveToPoint, point));
        public void MoveToPoint(nfloat x, nfloat y) => MoveToPoint(new CGPoint(x, y));
        public void AddLineToPoint(CGPoint point) => elements.Add((CGPathElementType.AddLineToPoint, point));
        public void AddLineToPoint(nfloat x, nfloat y) => AddLineToPoint(new CGPoint(x, y));
    }

    // A drawing context with no surface: TextMatrix keeps what is set; state and drawing calls do nothing.
    public partial class CGContext : IDisposable
    {
        public CGAffineTransform TextMatrix { get; set; } = CGAffineTransform.MakeIdentity();

        public void SaveState() { }
        public void RestoreState() { }
        public void TranslateCTM(nfloat tx, nfloat ty) { }
        public void ScaleCTM(nfloat sx, nfloat sy) { }
        public void ClipToRect(CGRect rect) { }
        public void EOClip() { }

        public void SetAllowsAntialiasing(bool allows) { }
        public void SetShouldAntialias(bool should) { }
        public void SetAllowsFontSmoothing(bool allows) { }
        public void SetShouldSmoothFonts(bool should) { }

        public void SetFillColor(CGColor color) { }
        public void SetStrokeColor(CGColor color) { }
        public void SetLineWidth(nfloat width) { }
        public void SetLineDash(nfloat phase, nfloat[] lengths) { }

        public void MoveTo(nfloat x, nfloat y) { }
        public void AddLineToPoint(nfloat x, nfloat y) { }
        public void AddPath(CGPath path) { }
        public void AddRect(CGRect rect) { }
        public void AddEllipseInRect(CGRect rect) { }

        public void StrokePath() { }
        public void DrawPath(CGPathDrawingMode mode) { }
        public void FillRect(CGRect rect) { }
        public void StrokeRectWithWidth(CGRect rect, nfloat width) { }
        public void StrokeEllipseInRect(CGRect rect) { }

        public void Dispose() { }
    }
}
