// Stand-in for macOS CoreGraphics (the host, not available here), continued: the geometry helpers and the
// image and context members AppKit code calls. Geometry keeps its values; drawing does nothing.
using System;

namespace CoreGraphics
{
    public partial struct CGPoint
    {
        public static CGPoint Empty => new CGPoint(0, 0);

        public override string ToString() => $"{{{(double)X}, {(double)Y}}}";
    }

    public partial struct CGSize
    {
        public static CGSize Empty => new CGSize(0, 0);

        public override string ToString() => $"{{{(double)Width}, {(double)Height}}}";
    }

    public partial struct CGRect
    {
        public static CGRect Empty => new CGRect(0, 0, 0, 0);

        public CGPoint Location
        {
            get => new CGPoint(X, Y);
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        public CGSize Size
        {
            get => new CGSize(Width, Height);
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public nfloat Left => X;
        public nfloat Right => X + Width;
        public nfloat Top => Y;
        public nfloat Bottom => Y + Height;
        public nfloat GetMinX() => X;
        public nfloat GetMaxX() => X + Width;
        public nfloat GetMinY() => Y;
        public nfloat GetMaxY() => Y + Height;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
        public bool IsEmpty => Width <= 0 || Height <= 0;

        // Grows the rectangle by dx, dy on every side.
        public void Inflate(nfloat dx, nfloat dy)
        {
            X -= dx;
            Y -= dy;
            Width += 2 * dx;
            Height += 2 * dy;
        }

        public void Offset(nfloat dx, nfloat dy)
        {
            X += dx;
            Y += dy;
        }

        public bool Contains(CGPoint p) => p.X >= X && p.Y >= Y && p.X < X + Width && p.Y < Y + Height;

        public bool IntersectsWith(CGRect r) => r.X < X + Width && X < r.X + r.Width && r.Y < Y + Height && Y < r.Y + r.Height;

        public static CGRect Union(CGRect a, CGRect b)
        {
            var x = NMath.Min(a.X, b.X);
            var y = NMath.Min(a.Y, b.Y);
            return new CGRect(x, y, NMath.Max(a.X + a.Width, b.X + b.Width) - x, NMath.Max(a.Y + a.Height, b.Y + b.Height) - y);
        }

        public static CGRect Intersect(CGRect a, CGRect b)
        {
            var x = NMath.Max(a.X, b.X);
            var y = NMath.Max(a.Y, b.Y);
            var r = NMath.Min(a.X + a.Width, b.X + b.Width);
            var t = NMath.Min(a.Y + a.Height, b.Y + b.Height);
            return r < x || t < y ? Empty : new CGRect(x, y, r - x, t - y);
        }

        public override string ToString() => $"{{{Location}, {Size}}}";
    }

    public enum CGInterpolationQuality
    {
        Default = 0,
        None = 1,
        Low = 2,
        Medium = 4,
        High = 3,
    }

    public class CGImage : IDisposable
    {
        public CGImage(nint width, nint height)
        {
            Width = width;
            Height = height;
        }

        public nint Width { get; }
        public nint Height { get; }

        public void Dispose() { }
    }

    public partial class CGContext
    {
        public CGInterpolationQuality InterpolationQuality { get; set; }

        public void ConcatCTM(CGAffineTransform transform) { }
        public void SetFillColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
        public void SetStrokeColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { }
        public void StrokeRect(CGRect rect) { }
        public void FillEllipseInRect(CGRect rect) { }
        public void DrawImage(CGRect rect, CGImage image) { }
        public void ClosePath() { }
        public void FillPath() { }
        public void Clip() { }
        public void BeginPath() { }
        public void AddArc(nfloat x, nfloat y, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise) { }
        public void SetAlpha(nfloat alpha) { }
        public void SetLineCap(CGLineCap cap) { }
        public void SetLineJoin(CGLineJoin join) { }
        public void ClearRect(CGRect rect) { }
        public void StrokeLineSegments(CGPoint[] points) { }
        public void AddLines(CGPoint[] points) { }
    }

    public enum CGLineCap
    {
        Butt = 0,
        Round = 1,
        Square = 2,
    }

    public enum CGLineJoin
    {
        Miter = 0,
        Round = 1,
        Bevel = 2,
    }
}
