// Stand-in for NGraphics (the cross-platform vector drawing library; not served here): the called members only.
// Geometry, colours, pens, brushes, fonts and path operations keep their values, and an image canvas hands its
// drawing to SkiaSharp, so an image saved with SaveAsPng shows what was drawn. Platforms.Current and
// ApplePlatform both create such SkiaSharp canvases.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace NGraphics
{
    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static readonly Point Zero = new Point(0, 0);

        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public Size(double size) : this(size, size)
        {
        }

        public static readonly Size Zero = new Size(0, 0);

        public override string ToString() => "(" + Width + ", " + Height + ")";
    }

    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point position, Size size) : this(position.X, position.Y, size.Width, size.Height)
        {
        }

        public Rect(Size size) : this(0, 0, size.Width, size.Height)
        {
        }

        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Point Position => new Point(X, Y);
        public Size Size => new Size(Width, Height);
        public Point Center => new Point(X + Width / 2, Y + Height / 2);

        /// <summary>Grows the rectangle by dx on the left and right and by dy on the top and bottom (negative shrinks).</summary>
        public void Inflate(double dx, double dy)
        {
            X -= dx;
            Y -= dy;
            Width += 2 * dx;
            Height += 2 * dy;
        }

        public override string ToString() => "[" + X + ", " + Y + ", " + Width + ", " + Height + "]";
    }

    /// <summary>A colour with red, green, blue and alpha channels from 0 to 1.</summary>
    public struct Color
    {
        public double Red;
        public double Green;
        public double Blue;
        public double Alpha;

        public Color(double red, double green, double blue, double alpha = 1.0)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public Color WithAlpha(double alpha) => new Color(Red, Green, Blue, alpha);

        public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1.0)
        {
            hue = hue - Math.Floor(hue);
            var c = brightness * saturation;
            var h6 = hue * 6.0;
            var x = c * (1 - Math.Abs(h6 % 2 - 1));
            double r, g, b;
            if (h6 < 1) { r = c; g = x; b = 0; }
            else if (h6 < 2) { r = x; g = c; b = 0; }
            else if (h6 < 3) { r = 0; g = c; b = x; }
            else if (h6 < 4) { r = 0; g = x; b = c; }
            else if (h6 < 5) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            var m = brightness - c;
            return new Color(r + m, g + m, b + m, alpha);
        }

        internal SKColor ToSKColor() => new SKColor(ToByte(Red), ToByte(Green), ToByte(Blue), ToByte(Alpha));

        private static byte ToByte(double v) => (byte)Math.Round(Math.Max(0, Math.Min(1, double.IsNaN(v) ? 0 : v)) * 255);

        public override string ToString() => "rgba(" + Red + ", " + Green + ", " + Blue + ", " + Alpha + ")";
    }

    public static class Colors
    {
        public static readonly Color Clear = new Color(0, 0, 0, 0);
        public static readonly Color Black = new Color(0, 0, 0, 1);
        public static readonly Color White = new Color(1, 1, 1, 1);
        public static readonly Color Gray = new Color(0.5, 0.5, 0.5, 1);
        public static readonly Color LightGray = new Color(0.75, 0.75, 0.75, 1);
        public static readonly Color DarkGray = new Color(0.25, 0.25, 0.25, 1);
        public static readonly Color Red = new Color(1, 0, 0, 1);
        public static readonly Color Green = new Color(0, 1, 0, 1);
        public static readonly Color Blue = new Color(0, 0, 1, 1);
        public static readonly Color Yellow = new Color(1, 1, 0, 1);
        public static readonly Color Orange = new Color(1, 0.647, 0, 1);
    }

    public class Font
    {
        public string Family { get; set; }
        public string Name { get => Family; set => Family = value; }
        public double Size { get; set; }

        public Font(string family, double size)
        {
            Family = family;
            Size = size;
        }

        public Font() : this(string.Empty, 16)
        {
        }
    }

    public class Pen
    {
        public Color Color;
        public double Width;

        public Pen(Color color, double width = 1.0)
        {
            Color = color;
            Width = width;
        }
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public Color Color;

        public SolidBrush(Color color)
        {
            Color = color;
        }

        public SolidBrush() : this(Colors.Black)
        {
        }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public Point Point;

        public MoveTo(Point point)
        {
            Point = point;
        }

        public MoveTo(double x, double y) : this(new Point(x, y))
        {
        }
    }

    public class LineTo : PathOp
    {
        public Point Point;

        public LineTo(Point point)
        {
            Point = point;
        }

        public LineTo(double x, double y) : this(new Point(x, y))
        {
        }
    }

    public class ClosePath : PathOp
    {
    }

    /// <summary>An affine transform: x' = A x + C y + E, y' = B x + D y + F.</summary>
    public struct Transform
    {
        public double A, B, C, D, E, F;

        public Transform(double a, double b, double c, double d, double e, double f)
        {
            A = a; B = b; C = c; D = d; E = e; F = f;
        }

        public static readonly Transform Identity = new Transform(1, 0, 0, 1, 0, 0);

        public static Transform Translate(double dx, double dy) => new Transform(1, 0, 0, 1, dx, dy);

        public static Transform Scale(double sx, double sy) => new Transform(sx, 0, 0, sy, 0, 0);

        public static Transform RotateDegrees(double angleDegrees)
        {
            var r = angleDegrees * Math.PI / 180.0;
            var cos = Math.Cos(r);
            var sin = Math.Sin(r);
            return new Transform(cos, sin, -sin, cos, 0, 0);
        }
    }

    /// <summary>Measured text: its advance width and the font's ascent and descent.</summary>
    public struct TextMetrics
    {
        public double Width;
        public double Ascent;
        public double Descent;

        public Size Size => new Size(Width, Ascent + Descent);
    }

    public interface IImage
    {
        Size Size { get; }
        double Scale { get; }
        void SaveAsPng(Stream stream);
    }

    public interface ICanvas
    {
        void SaveState();
        void RestoreState();
        void Transform(Transform transform);
        TextMetrics MeasureText(string text, Font font);
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null);
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
        void DrawImage(IImage image, Rect frame, double alpha = 1.0);
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    /// <summary>The shorthand drawing calls of NGraphics, written over the ICanvas members.</summary>
    public static class CanvasEx
    {
        public static void Translate(this ICanvas canvas, double dx, double dy) => canvas.Transform(NGraphics.Transform.Translate(dx, dy));
        public static void Translate(this ICanvas canvas, Point translation) => canvas.Translate(translation.X, translation.Y);
        public static void Translate(this ICanvas canvas, Size translation) => canvas.Translate(translation.Width, translation.Height);
        public static void Scale(this ICanvas canvas, double sx, double sy) => canvas.Transform(NGraphics.Transform.Scale(sx, sy));
        public static void Scale(this ICanvas canvas, double scale) => canvas.Scale(scale, scale);
        public static void Scale(this ICanvas canvas, Size scale) => canvas.Scale(scale.Width, scale.Height);
        public static void Rotate(this ICanvas canvas, double angleDegrees) => canvas.Transform(NGraphics.Transform.RotateDegrees(angleDegrees));

        public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Brush brush)
        {
            // NGraphics places a point's text with its baseline at point.Y.
            var metrics = canvas.MeasureText(text ?? string.Empty, font);
            canvas.DrawText(text, new Rect(point.X, point.Y, metrics.Width, metrics.Size.Height), font, TextAlignment.Left, null, brush);
        }

        public static void DrawRectangle(this ICanvas canvas, Rect frame, Pen pen = null, Brush brush = null) => canvas.DrawRectangle(frame, Size.Zero, pen, brush);

        public static void DrawRectangle(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null) =>
            canvas.DrawRectangle(new Rect(x, y, width, height), Size.Zero, pen, brush);

        public static void FillRectangle(this ICanvas canvas, Rect frame, Color color) => canvas.DrawRectangle(frame, Size.Zero, null, new SolidBrush(color));

        public static void FillRectangle(this ICanvas canvas, Rect frame, Brush brush) => canvas.DrawRectangle(frame, Size.Zero, null, brush);

        public static void FillRectangle(this ICanvas canvas, double x, double y, double width, double height, Color color) =>
            canvas.DrawRectangle(new Rect(x, y, width, height), Size.Zero, null, new SolidBrush(color));

        public static void StrokeRectangle(this ICanvas canvas, Rect frame, Color color, double width = 1.0) =>
            canvas.DrawRectangle(frame, Size.Zero, new Pen(color, width), null);

        public static void DrawEllipse(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null) =>
            canvas.DrawEllipse(new Rect(x, y, width, height), pen, brush);

        public static void FillEllipse(this ICanvas canvas, Rect frame, Color color) => canvas.DrawEllipse(frame, null, new SolidBrush(color));

        public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width = 1.0) =>
            canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width), null);

        public static void DrawLine(this ICanvas canvas, Point start, Point end, Color color, double width = 1.0) =>
            canvas.DrawLine(start.X, start.Y, end.X, end.Y, color, width);
    }

    public interface IPlatform
    {
        string Name { get; }
        IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true);
    }

    public static class Platforms
    {
        private static IPlatform current;

        public static IPlatform Current
        {
            get => current ?? (current = new SkiaPlatform());
            set => current = value;
        }
    }

    /// <summary>A platform whose image canvases draw with SkiaSharp.</summary>
    public class SkiaPlatform : IPlatform
    {
        public virtual string Name => "Skia";

        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true) =>
            new SkiaImageCanvas(size, scale, transparency);
    }

    /// <summary>On the macOS stand-in the Apple platform draws with SkiaSharp too.</summary>
    public class ApplePlatform : SkiaPlatform
    {
        public override string Name => "Apple";
    }

    /// <summary>An image canvas over a SkiaSharp bitmap of size × scale pixels.</summary>
    public class SkiaImageCanvas : IImageCanvas, IDisposable
    {
        private readonly SKBitmap bitmap;
        private readonly SKCanvas canvas;
        private readonly Size size;
        private readonly double scale;

        public SkiaImageCanvas(Size size, double scale = 1.0, bool transparency = true)
        {
            this.size = size;
            this.scale = scale <= 0 ? 1.0 : scale;
            var pixelWidth = Math.Max(1, (int)Math.Ceiling(size.Width * this.scale));
            var pixelHeight = Math.Max(1, (int)Math.Ceiling(size.Height * this.scale));
            bitmap = new SKBitmap(new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888,
                transparency ? SKAlphaType.Premul : SKAlphaType.Opaque));
            canvas = new SKCanvas(bitmap);
            canvas.Clear(transparency ? SKColors.Transparent : SKColors.White);
            if (this.scale != 1.0)
                canvas.Scale((float)this.scale);
        }

        public void SaveState() => canvas.Save();

        public void RestoreState() => canvas.Restore();

        public void Transform(Transform transform)
        {
            var m = new SKMatrix((float)transform.A, (float)transform.C, (float)transform.E,
                (float)transform.B, (float)transform.D, (float)transform.F, 0, 0, 1);
            canvas.Concat(in m);
        }

        private static SKFont ToSKFont(Font font)
        {
            var typeface = string.IsNullOrWhiteSpace(font?.Family) ? SKTypeface.Default : (SKTypeface.FromFamilyName(font.Family) ?? SKTypeface.Default);
            return new SKFont(typeface, (float)(font?.Size ?? 16));
        }

        public TextMetrics MeasureText(string text, Font font)
        {
            using (var skFont = ToSKFont(font))
            {
                var width = skFont.MeasureText(text ?? string.Empty);
                var metrics = skFont.Metrics;
                return new TextMetrics { Width = width, Ascent = -metrics.Ascent, Descent = metrics.Descent };
            }
        }

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (pen == null && brush == null)
                brush = new SolidBrush(Colors.Black);
            using (var skFont = ToSKFont(font))
            {
                // NGraphics draws a frame's text with its baseline at frame.Y.
                var x = (float)frame.X;
                var align = SKTextAlign.Left;
                if (alignment == TextAlignment.Center)
                {
                    x = (float)(frame.X + frame.Width / 2);
                    align = SKTextAlign.Center;
                }
                else if (alignment == TextAlignment.Right)
                {
                    x = (float)frame.Right;
                    align = SKTextAlign.Right;
                }
                var y = (float)frame.Y;
                if (brush is SolidBrush solid)
                {
                    using (var paint = new SKPaint { IsAntialias = true, Color = solid.Color.ToSKColor(), Style = SKPaintStyle.Fill })
                        canvas.DrawText(text, x, y, align, skFont, paint);
                }
                if (pen != null)
                {
                    using (var paint = new SKPaint { IsAntialias = true, Color = pen.Color.ToSKColor(), Style = SKPaintStyle.Stroke, StrokeWidth = (float)pen.Width })
                        canvas.DrawText(text, x, y, align, skFont, paint);
                }
            }
        }

        private void Paint(SKPath path, Pen pen, Brush brush)
        {
            if (brush is SolidBrush solid)
            {
                using (var paint = new SKPaint { IsAntialias = true, Color = solid.Color.ToSKColor(), Style = SKPaintStyle.Fill })
                    canvas.DrawPath(path, paint);
            }
            if (pen != null)
            {
                using (var paint = new SKPaint { IsAntialias = true, Color = pen.Color.ToSKColor(), Style = SKPaintStyle.Stroke, StrokeWidth = (float)pen.Width })
                    canvas.DrawPath(path, paint);
            }
        }

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
        {
            if (ops == null)
                return;
            using (var path = new SKPath())
            {
                foreach (var op in ops)
                {
                    switch (op)
                    {
                        case MoveTo m:
                            path.MoveTo((float)m.Point.X, (float)m.Point.Y);
                            break;
                        case LineTo l:
                            path.LineTo((float)l.Point.X, (float)l.Point.Y);
                            break;
                        case ClosePath _:
                            path.Close();
                            break;
                    }
                }
                Paint(path, pen, brush);
            }
        }

        public void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null)
        {
            using (var path = new SKPath())
            {
                var rect = new SKRect((float)frame.X, (float)frame.Y, (float)frame.Right, (float)frame.Bottom);
                if (corner.Width > 0 || corner.Height > 0)
                    path.AddRoundRect(rect, (float)corner.Width, (float)corner.Height);
                else
                    path.AddRect(rect);
                Paint(path, pen, brush);
            }
        }

        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null)
        {
            using (var path = new SKPath())
            {
                path.AddOval(new SKRect((float)frame.X, (float)frame.Y, (float)frame.Right, (float)frame.Bottom));
                Paint(path, pen, brush);
            }
        }

        public void DrawImage(IImage image, Rect frame, double alpha = 1.0)
        {
            if (!(image is SkiaImage skiaImage))
                return;
            using (var paint = new SKPaint { Color = SKColors.White.WithAlpha((byte)Math.Round(Math.Max(0, Math.Min(1, alpha)) * 255)) })
                canvas.DrawBitmap(skiaImage.Bitmap, new SKRect((float)frame.X, (float)frame.Y, (float)frame.Right, (float)frame.Bottom), paint);
        }

        public IImage GetImage()
        {
            canvas.Flush();
            return new SkiaImage(bitmap.Copy(), size, scale);
        }

        public void Dispose()
        {
            canvas.Dispose();
            bitmap.Dispose();
        }
    }

    /// <summary>A drawn image: a SkiaSharp bitmap.</summary>
    public class SkiaImage : IImage
    {
        public SKBitmap Bitmap { get; }
        public Size Size { get; }
        public double Scale { get; }

        public SkiaImage(SKBitmap bitmap, Size size, double scale)
        {
            Bitmap = bitmap;
            Size = size;
            Scale = scale;
        }

        public void SaveAsPng(Stream stream)
        {
            using (var data = Bitmap.Encode(SKEncodedImageFormat.Png, 100))
                data.SaveTo(stream);
        }
    }
}
