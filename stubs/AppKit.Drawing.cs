// Stand-in for macOS AppKit (the host, not available here): colours, fonts, images, graphics contexts,
// text attributes, alerts, the pasteboard and dragging. Colours and fonts keep their values (a font's
// metrics are fixed proportions of its size); drawing does nothing; a bitmap is a blank pixel buffer of its
// size, saved as a valid PNG. An alert has nobody to ask here: it answers with its default button, unless
// NSAlert.Responder (a test or a scripted user) chooses.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        private NSColor(nfloat r, nfloat g, nfloat b, nfloat a, string name = null)
        {
            RedComponent = r;
            GreenComponent = g;
            BlueComponent = b;
            AlphaComponent = a;
            Name = name;
        }

        internal string Name { get; }

        public nfloat RedComponent { get; }
        public nfloat GreenComponent { get; }
        public nfloat BlueComponent { get; }
        public nfloat AlphaComponent { get; }

        public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);

        // Components of 0-255.
        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255f, green / 255f, blue / 255f, 1);
        public static NSColor FromRgba(int red, int green, int blue, int alpha) => new NSColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);
        public static NSColor FromCalibratedRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => FromRgba(red, green, blue, alpha);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => FromRgba(red, green, blue, alpha);
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);
        public static NSColor FromCalibratedWhite(nfloat white, nfloat alpha) => FromWhite(white, alpha);
        public static NSColor FromCGColor(CGColor color) => new NSColor(color.Components[0], color.Components[1], color.Components[2], color.Alpha);

        public static NSColor FromHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
        {
            double h = hue * 6, s = saturation, v = brightness;
            var i = (int)Math.Floor(h) % 6;
            var f = h - Math.Floor(h);
            double p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
            double r, g, b;
            switch (i)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return new NSColor((nfloat)r, (nfloat)g, (nfloat)b, alpha);
        }

        public static NSColor FromCalibratedHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha) => FromHsba(hue, saturation, brightness, alpha);

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(RedComponent, GreenComponent, BlueComponent, alpha, Name);

        public NSColor UsingColorSpace(NSColorSpace space) => this;

        public NSColor BlendedColor(nfloat fraction, NSColor color) => new NSColor(
            RedComponent + (color.RedComponent - RedComponent) * fraction,
            GreenComponent + (color.GreenComponent - GreenComponent) * fraction,
            BlueComponent + (color.BlueComponent - BlueComponent) * fraction,
            AlphaComponent + (color.AlphaComponent - AlphaComponent) * fraction);

        public void Set() { }
        public void SetFill() { }
        public void SetStroke() { }

        // The named system colours, in their light appearance.
        private static NSColor Named(string name, double r, double g, double b, double a = 1) => new NSColor((nfloat)r, (nfloat)g, (nfloat)b, (nfloat)a, name);

        public static NSColor Black => Named("black", 0, 0, 0);
        public static NSColor White => Named("white", 1, 1, 1);
        public static NSColor Gray => Named("gray", 0.5, 0.5, 0.5);
        public static NSColor LightGray => Named("lightGray", 2 / 3.0, 2 / 3.0, 2 / 3.0);
        public static NSColor DarkGray => Named("darkGray", 1 / 3.0, 1 / 3.0, 1 / 3.0);
        public static NSColor Red => Named("red", 1, 0, 0);
        public static NSColor Green => Named("green", 0, 1, 0);
        public static NSColor Blue => Named("blue", 0, 0, 1);
        public static NSColor Yellow => Named("yellow", 1, 1, 0);
        public static NSColor Orange => Named("orange", 1, 0.5, 0);
        public static NSColor Clear => Named("clear", 0, 0, 0, 0);
        public static NSColor Text => Named("textColor", 0, 0, 0, 0.85);
        public static NSColor TextBackground => Named("textBackgroundColor", 1, 1, 1);
        public static NSColor ControlText => Named("controlTextColor", 0, 0, 0, 0.85);
        public static NSColor SecondaryLabelColor => Named("secondaryLabelColor", 0, 0, 0, 0.5);
        public static NSColor LabelColor => Named("labelColor", 0, 0, 0, 0.85);
        public static NSColor DisabledControlText => Named("disabledControlTextColor", 0, 0, 0, 0.25);
        public static NSColor ControlBackground => Named("controlBackgroundColor", 1, 1, 1);
        public static NSColor Control => Named("controlColor", 1, 1, 1);
        public static NSColor WindowBackground => Named("windowBackgroundColor", 0.925, 0.925, 0.925);
        public static NSColor Grid => Named("gridColor", 0.9, 0.9, 0.9);
        public static NSColor Highlight => Named("highlightColor", 1, 1, 1);
        public static NSColor SelectedControl => Named("selectedControlColor", 0.7, 0.84, 1);
        public static NSColor SelectedText => Named("selectedTextColor", 0, 0, 0);
        public static NSColor SelectedTextBackground => Named("selectedTextBackgroundColor", 0.7, 0.84, 1);
        public static NSColor AlternateSelectedControl => Named("alternateSelectedControlColor", 0, 0.39, 0.88);
        public static NSColor AlternateSelectedControlText => Named("alternateSelectedControlTextColor", 1, 1, 1);
        public static NSColor SecondarySelectedControl => Named("secondarySelectedControlColor", 0.86, 0.86, 0.86);
        public static NSColor SystemBlue => Named("systemBlueColor", 0, 0.48, 1);
        public static NSColor SystemRed => Named("systemRedColor", 1, 0.23, 0.19);
        public static NSColor SystemGreen => Named("systemGreenColor", 0.16, 0.8, 0.25);
        public static NSColor SystemGray => Named("systemGrayColor", 0.56, 0.56, 0.58);
        public static NSColor SystemOrange => Named("systemOrangeColor", 1, 0.58, 0);
        public static NSColor ControlAccent => Named("controlAccentColor", 0, 0.48, 1);
        public static NSColor Link => Named("linkColor", 0, 0.41, 0.85);
        public static NSColor UnderPageBackground => Named("underPageBackgroundColor", 0.59, 0.59, 0.59);

        public override string ToString() => Name ?? $"rgba({(double)RedComponent},{(double)GreenComponent},{(double)BlueComponent},{(double)AlphaComponent})";
    }

    public class NSColorSpace : NSObject
    {
        private NSColorSpace(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public static NSColorSpace DeviceRGB { get; } = new NSColorSpace("NSDeviceRGBColorSpace");
        public static NSColorSpace CalibratedRGB { get; } = new NSColorSpace("NSCalibratedRGBColorSpace");
        public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace("NSGenericRGBColorSpace");
        public static NSColorSpace SRGBColorSpace { get; } = new NSColorSpace("sRGB");
        public static NSColorSpace DeviceRGBColorSpace => DeviceRGB;

        public static implicit operator string(NSColorSpace space) => space?.Name;
    }

    public class NSFont : NSObject
    {
        private NSFont(string name, nfloat size, bool bold = false)
        {
            FontName = name;
            PointSize = size;
            Bold = bold;
        }

        public string FontName { get; }
        public string FamilyName => FontName;
        public string DisplayName => FontName;
        public nfloat PointSize { get; }
        internal bool Bold { get; }

        public nfloat Ascender => PointSize * 0.77f;
        public nfloat Descender => -PointSize * 0.23f;
        public nfloat CapHeight => PointSize * 0.72f;
        public nfloat XHeight => PointSize * 0.52f;
        public nfloat Leading => 0;
        public CGRect BoundingRectForFont => new CGRect(0, Descender, PointSize, Ascender - Descender);

        internal nfloat LineHeight => Ascender - Descender;

        // The typographic width of a text: an average advance of half the size per character.
        internal nfloat Measure(string text) => PointSize * 0.5f * (text?.Length ?? 0);

        public static nfloat SystemFontSize => 13;
        public static nfloat SmallSystemFontSize => 11;
        public static nfloat LabelFontSize => 10;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize);
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(".AppleSystemUIFont", fontSize, weight >= 0.3);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize, true);
        public static NSFont LabelFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont MessageFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont ControlContentFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont UserFixedPitchFontOfSize(nfloat fontSize) => new NSFont("Menlo-Regular", fontSize);
        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize, nfloat weight) => SystemFontOfSize(fontSize, weight);
        public static NSFont FromFontName(string fontName, nfloat fontSize) => fontName == null ? null : new NSFont(fontName, fontSize, fontName.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0);

        public NSFont WithSize(nfloat fontSize) => new NSFont(FontName, fontSize, Bold);
    }

    public static class NSFontWeight
    {
        public static nfloat Regular => 0;
        public static nfloat Medium => (nfloat)0.23;
        public static nfloat Semibold => (nfloat)0.3;
        public static nfloat Bold => (nfloat)0.4;
        public static nfloat Light => (nfloat)(-0.4);
    }

    public class NSFontManager : NSObject
    {
        public static NSFontManager SharedFontManager { get; } = new NSFontManager();

        public NSFont ConvertFont(NSFont font, NSFontTraitMask trait) =>
            trait.HasFlag(NSFontTraitMask.Bold) ? NSFont.BoldSystemFontOfSize(font.PointSize) : font;
    }

    public class NSImageRep : NSObject
    {
        public CGSize Size { get; set; }
        public nint PixelsWide { get; protected set; }
        public nint PixelsHigh { get; protected set; }
    }

    // A bitmap of its pixel size; nothing draws into it here, so its pixels stay clear.
    public class NSBitmapImageRep : NSImageRep
    {
        private readonly byte[] pixels;

        public NSBitmapImageRep(IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar,
            string colorSpaceName, NSBitmapFormat bitmapFormat, nint rBytes, nint pBits)
        {
            PixelsWide = (nint)Math.Max(0, (long)width);
            PixelsHigh = (nint)Math.Max(0, (long)height);
            Size = new CGSize(PixelsWide, PixelsHigh);
            pixels = new byte[(long)PixelsWide * (long)PixelsHigh * 4];
        }

        public NSBitmapImageRep(IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar,
            NSColorSpace colorSpace, NSBitmapFormat bitmapFormat, nint rBytes, nint pBits)
            : this(planes, width, height, bps, spp, alpha, isPlanar, colorSpace?.Name, bitmapFormat, rBytes, pBits)
        {
        }

        internal NSBitmapImageRep(CGSize size) : this(IntPtr.Zero, (nint)(long)size.Width, (nint)(long)size.Height, 8, 4, true, false, "NSDeviceRGBColorSpace", 0, 0, 0)
        {
        }

        public nint BytesPerRow => PixelsWide * 4;

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
        {
            if (storageType != NSBitmapImageFileType.Png)
                throw new NotSupportedException("Only PNG is written here.");
            return NSData.FromArray(Png.Encode((int)PixelsWide, (int)PixelsHigh, pixels));
        }

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType) => RepresentationUsingTypeProperties(storageType, null);
    }

    // A minimal PNG writer (8-bit RGBA, no filtering).
    internal static class Png
    {
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        internal static byte[] Encode(int width, int height, byte[] rgba)
        {
            using var output = new MemoryStream();
            output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            Chunk(output, "IHDR", header);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                {
                    for (var y = 0; y < height; y++)
                    {
                        z.WriteByte(0);
                        z.Write(rgba, y * width * 4, width * 4);
                    }
                }
                Chunk(output, "IDAT", raw.ToArray());
            }
            Chunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBigEndian(len, 0, (uint)data.Length);
            s.Write(len);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(data);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typeBytes.Concat(data))
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            s.Write(crcBytes);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    public partial class NSImage
    {
        private static readonly Dictionary<string, NSImage> named = new Dictionary<string, NSImage>();

        public NSImage()
        {
        }

        public NSImage(CGSize size)
        {
            Size = size;
        }

        // An image file (null path or a missing file gives an empty image, as the host gives an invalid one).
        public NSImage(string fileName)
        {
            if (fileName != null && File.Exists(fileName))
                Data = NSData.FromFile(fileName);
        }

        public NSImage(NSUrl url)
        {
            Data = url == null ? null : NSData.FromUrl(url);
        }

        public NSImage(CGImage cgImage, CGSize size)
        {
            Size = size;
        }

        public CGSize Size { get; set; }

        public bool Template { get; set; }

        public string Name { get; private set; }

        public bool IsValid => Data != null || Size.Width > 0;

        // An image of the application's resources (Resources/<name>.png or the name as given), or null.
        public static NSImage ImageNamed(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (named)
            {
                if (named.TryGetValue(name, out var cached))
                    return cached;
                var dir = NSBundle.MainBundle.ResourcePath;
                var path = new[] { name, name + ".png", name + ".pdf", name + ".icns" }.Select(n => Path.Combine(dir, n)).FirstOrDefault(File.Exists);
                if (path == null)
                    return null;
                var image = new NSImage(path) { Name = name };
                named[name] = image;
                return image;
            }
        }

        public void LockFocus() { }
        public void UnlockFocus() { }
        public void Draw(CGRect rect) { }
        public void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
        public void AddRepresentation(NSImageRep imageRep) => Size = imageRep.Size;

        public NSData AsTiff() => Data;

        public CGImage CGImage => new CGImage((nint)(long)Size.Width, (nint)(long)Size.Height);

        public CGImage AsCGImage(ref CGRect proposedDestRect, NSGraphicsContext referenceContext, NSDictionary hints) => CGImage;
    }

    public enum NSCompositingOperation : ulong
    {
        Clear = 0,
        Copy = 1,
        SourceOver = 2,
    }

    // The current context is per thread, as on the host; a context from a bitmap draws nothing into it.
    public class NSGraphicsContext : NSObject
    {
        [ThreadStatic]
        private static NSGraphicsContext current;

        [ThreadStatic]
        private static Stack<NSGraphicsContext> saved;

        private NSGraphicsContext()
        {
        }

        // A view being drawn always has a context; outside drawing there is one for the thread.
        public static NSGraphicsContext CurrentContext
        {
            get => current ??= new NSGraphicsContext();
            set => current = value;
        }

        public static NSGraphicsContext FromBitmap(NSBitmapImageRep bitmapRep) => new NSGraphicsContext { Bitmap = bitmapRep };

        public static NSGraphicsContext FromCGContext(CGContext graphicsPort, bool initialFlippedState) => new NSGraphicsContext { port = graphicsPort, IsFlipped = initialFlippedState };

        internal NSBitmapImageRep Bitmap { get; private set; }

        private CGContext port;

        public CGContext GraphicsPort => port ??= new CGContext();

        public CGContext CGContext => GraphicsPort;

        public bool IsFlipped { get; private set; }

        public bool ShouldAntialias { get; set; } = true;

        public NSImageInterpolation ImageInterpolation { get; set; }

        public static void GlobalSaveGraphicsState() => (saved ??= new Stack<NSGraphicsContext>()).Push(current);

        public static void GlobalRestoreGraphicsState()
        {
            if (saved != null && saved.Count > 0)
                current = saved.Pop();
        }

        public void SaveGraphicsState() => GraphicsPort.SaveState();

        public void RestoreGraphicsState() => GraphicsPort.RestoreState();

        public void FlushGraphics() { }
    }

    public enum NSImageInterpolation : ulong
    {
        Default = 0,
        None = 1,
        Low = 2,
        Medium = 4,
        High = 3,
    }

    // A path of elements; stroking or filling it draws nothing.
    public class NSBezierPath : NSObject
    {
        private readonly CGPath path = new CGPath();

        public nfloat LineWidth { get; set; } = 1;

        public CGRect Bounds { get; private set; }

        public static NSBezierPath FromRect(CGRect rect)
        {
            var p = new NSBezierPath();
            p.AppendPathWithRect(rect);
            return p;
        }

        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => FromRect(rect);

        public static NSBezierPath FromOvalInRect(CGRect rect) => FromRect(rect);

        public void AppendPathWithRect(CGRect rect)
        {
            path.MoveToPoint(rect.X, rect.Y);
            path.AddLineToPoint(rect.X + rect.Width, rect.Y);
            path.AddLineToPoint(rect.X + rect.Width, rect.Y + rect.Height);
            path.AddLineToPoint(rect.X, rect.Y + rect.Height);
            Grow(rect);
        }

        public void MoveTo(CGPoint point)
        {
            path.MoveToPoint(point);
            Grow(new CGRect(point, CGSize.Empty));
        }

        public void LineTo(CGPoint point)
        {
            path.AddLineToPoint(point);
            Grow(new CGRect(point, CGSize.Empty));
        }

        public void ClosePath() { }

        private void Grow(CGRect r)
        {
            Bounds = Bounds.Width == 0 && Bounds.Height == 0 && Bounds.X == 0 && Bounds.Y == 0 ? r : CGRect.Union(Bounds, r);
        }

        public void Fill() { }
        public void Stroke() { }
        public void AddClip() { }
        public void SetClip() { }

        public static void FillRect(CGRect rect) { }
        public static void StrokeRect(CGRect rect) { }
        public static void StrokeLine(CGPoint p1, CGPoint p2) { }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor ArrowCursor { get; } = new NSCursor();
        public static NSCursor PointingHandCursor { get; } = new NSCursor();
        public static NSCursor IBeamCursor { get; } = new NSCursor();
        public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor();
        public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

        public void Set() => CurrentCursor = this;
        public void Push() => CurrentCursor = this;
        public static void Pop() => CurrentCursor = ArrowCursor;
        public static void Hide() { }
        public static void Unhide() { }
    }

    // The attribute keys of attributed strings.
    public static class NSStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
        public static NSString BackgroundColor { get; } = new NSString("NSBackgroundColor");
        public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");
        public static NSString UnderlineStyle { get; } = new NSString("NSUnderline");
        public static NSString StrikethroughStyle { get; } = new NSString("NSStrikethrough");
        public static NSString Link { get; } = new NSString("NSLink");
        public static NSString KerningAdjustment { get; } = new NSString("NSKern");
        public static NSString BaselineOffset { get; } = new NSString("NSBaselineOffset");
        public static NSString ToolTip { get; } = new NSString("NSToolTip");
        public static NSString Cursor { get; } = new NSString("NSCursor");
    }

    public class NSParagraphStyle : NSObject
    {
        public static NSParagraphStyle Default => new NSMutableParagraphStyle();
        public static NSParagraphStyle DefaultParagraphStyle => Default;

        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual float TighteningFactorForTruncation { get; set; } = 0.05f;
        public virtual nfloat LineSpacing { get; set; }
        public virtual nfloat ParagraphSpacing { get; set; }
        public virtual nfloat HeadIndent { get; set; }
        public virtual nfloat FirstLineHeadIndent { get; set; }
        public virtual nfloat TailIndent { get; set; }
        public virtual nfloat MinimumLineHeight { get; set; }
        public virtual nfloat MaximumLineHeight { get; set; }
        public virtual nfloat LineHeightMultiple { get; set; }

        public NSMutableParagraphStyle MutableCopy() => new NSMutableParagraphStyle
        {
            Alignment = Alignment,
            LineBreakMode = LineBreakMode,
            TighteningFactorForTruncation = TighteningFactorForTruncation,
            LineSpacing = LineSpacing,
            ParagraphSpacing = ParagraphSpacing,
        };
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public static class NSAttributedStringExtensions
    {
        public static void DrawString(this NSAttributedString text, CGPoint point) { }

        public static void DrawString(this NSAttributedString text, CGRect rect) { }

        public static void DrawInRect(this NSAttributedString text, CGRect rect) { }

        public static CGRect BoundingRectWithSize(this NSAttributedString text, CGSize size, NSStringDrawingOptions options) =>
            new CGRect(CGPoint.Empty, text.Size);
    }

    [Flags]
    public enum NSStringDrawingOptions : long
    {
        UsesLineFragmentOrigin = 1,
        UsesFontLeading = 2,
        DisableScreenFontSubstitution = 4,
        UsesDeviceMetrics = 8,
        OneShot = 16,
        TruncatesLastVisibleLine = 32,
    }

    public enum NSUnderlineStyle : long
    {
        None = 0,
        Single = 1,
        Thick = 2,
        Double = 9,
    }

    public class NSAlert : NSObject
    {
        private readonly List<NSButton> buttons = new List<NSButton>();

        // Chooses the answer of a shown alert (the button's response: NSAlertButtonReturn.First + index);
        // with none set, the default (first) button is chosen, as when the user presses Return.
        public static Func<NSAlert, nint> Responder { get; set; }

        // The alerts shown, last first (most recent at index 0 is not kept; the list is in show order).
        public static List<NSAlert> Shown { get; } = new List<NSAlert>();

        public string MessageText { get; set; } = string.Empty;
        public string InformativeText { get; set; } = string.Empty;
        public NSAlertStyle AlertStyle { get; set; } = NSAlertStyle.Warning;
        public NSImage Icon { get; set; }
        public NSView AccessoryView { get; set; }
        public bool ShowsHelp { get; set; }
        public bool ShowsSuppressionButton { get; set; }
        public NSButton SuppressionButton { get; } = new NSButton();
        public NSWindow Window { get; } = new NSPanel(new CGRect(0, 0, 420, 150), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
        public NSButton[] Buttons => buttons.ToArray();

        // Legacy alerts answer with NSAlertType values instead of button returns.
        private bool legacy;

        public NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title, Tag = (nint)((long)NSAlertButtonReturn.First + buttons.Count) };
            if (buttons.Count == 0)
                b.KeyEquivalent = "\r";
            buttons.Add(b);
            return b;
        }

        public static NSAlert WithMessage(string message, string defaultButton, string alternateButton, string otherButton, string full)
        {
            var alert = new NSAlert { MessageText = message ?? string.Empty, InformativeText = full ?? string.Empty, legacy = true };
            alert.AddButton(defaultButton ?? "OK");
            if (alternateButton != null)
                alert.AddButton(alternateButton);
            if (otherButton != null)
                alert.AddButton(otherButton);
            return alert;
        }

        public static NSAlert WithError(NSError error) => new NSAlert { MessageText = error?.Description ?? string.Empty };

        private nint Answer()
        {
            if (buttons.Count == 0)
                AddButton("OK");
            lock (Shown)
                Shown.Add(this);
            var response = Responder?.Invoke(this) ?? (nint)(long)NSAlertButtonReturn.First;
            if (!legacy)
                return response;
            switch ((long)response - (long)NSAlertButtonReturn.First)
            {
                case 0: return (nint)(long)NSAlertType.DefaultReturn;
                case 1: return (nint)(long)NSAlertType.AlternateReturn;
                case 2: return (nint)(long)NSAlertType.OtherReturn;
                default: return response;
            }
        }

        public nint RunModal() => Answer();

        public nint RunSheetModal(NSWindow window) => Answer();

        // The answer comes back on the main thread after the sheet "closes".
        public void BeginSheetForResponse(NSWindow window, Action<nint> onEnded)
        {
            var response = Answer();
            MainLoop.Post(() => onEnded?.Invoke(response));
        }

        public void BeginSheet(NSWindow window) => Answer();

        public void BeginSheet(NSWindow window, Action onEnded)
        {
            Answer();
            MainLoop.Post(() => onEnded?.Invoke());
        }

        public void Layout() { }
    }

    public interface INSDraggingInfo
    {
        NSPasteboard DraggingPasteboard { get; }
        NSDragOperation DraggingSourceOperationMask { get; }
        CGPoint DraggingLocation { get; }
    }

    public class NSDraggingInfo : NSObject, INSDraggingInfo
    {
        public NSDraggingInfo(NSPasteboard pasteboard, NSDragOperation operationMask = NSDragOperation.All, CGPoint location = default)
        {
            DraggingPasteboard = pasteboard;
            DraggingSourceOperationMask = operationMask;
            DraggingLocation = location;
        }

        public NSPasteboard DraggingPasteboard { get; }
        public NSDragOperation DraggingSourceOperationMask { get; }
        public CGPoint DraggingLocation { get; }
        public NSObject DraggingSource { get; set; }
        public nint DraggingSequenceNumber { get; set; }
    }
}
