using System;
using System.Globalization;

namespace Events
{
    /// <summary>
    /// A colour as red, green, blue and alpha channels from 0 to 1. The same value is D.ColorSpec in the
    /// macOS drawing code (see ColorSpec.cs in 001_AppleInterop).
    /// </summary>
    public readonly struct ColorValue : IEquatable<ColorValue>
    {
        private readonly float red;
        private readonly float green;
        private readonly float blue;
        private readonly float alpha;

        public ColorValue(float red, float green, float blue, float alpha)
        {
            this.red = Clamp(red);
            this.green = Clamp(green);
            this.blue = Clamp(blue);
            this.alpha = Clamp(alpha);
        }

        /// <summary>Red channel.</summary>
        public float f() => red;

        /// <summary>Green channel.</summary>
        public float G() => green;

        /// <summary>Blue channel.</summary>
        public float g() => blue;

        /// <summary>Alpha channel.</summary>
        public float H() => alpha;

        /// <summary>The unset colour: fully transparent.</summary>
        public static ColorValue Default => default(ColorValue);

        public static ColorValue CreateDefault() => new ColorValue();

        /// <summary>The colour of packet-loss marks on a time graph.</summary>
        public static ColorValue PacketLoss() => FromRgba(255, 0, 0);

        /// <summary>Channels from 0 to 255.</summary>
        public static ColorValue FromRgba(int red, int green, int blue) => new ColorValue(red / 255f, green / 255f, blue / 255f, 1f);

        /// <summary>
        /// Channels from 0 to 1, or from 0 to 255 when any colour channel is above 1; alpha is always from 0 to 1.
        /// </summary>
        public static ColorValue FromRgba(float red, float green, float blue, float alpha)
        {
            if (red > 1f || green > 1f || blue > 1f)
            {
                return new ColorValue(red / 255f, green / 255f, blue / 255f, alpha);
            }
            return new ColorValue(red, green, blue, alpha);
        }

        /// <summary>A hexadecimal RRGGBB text (a leading '#' is allowed) with the given alpha.</summary>
        public static ColorValue FromRgba(string hex, float alpha) => FromHex(hex, alpha);

        /// <summary>A hexadecimal RRGGBB text (a leading '#' is allowed) with the given alpha.</summary>
        public static ColorValue A(string hex, float alpha) => FromHex(hex, alpha);

        /// <summary>
        /// A hexadecimal RRGGBB or RGB text (a leading '#' is allowed) with the given alpha. A text that is not
        /// hexadecimal gives black at that alpha.
        /// </summary>
        public static ColorValue FromHex(string hex, float alpha)
        {
            string digits = (hex ?? string.Empty).Trim().TrimStart('#');
            if (digits.Length == 3)
            {
                digits = new string(new[] { digits[0], digits[0], digits[1], digits[1], digits[2], digits[2] });
            }
            if (digits.Length != 6 || !int.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            {
                return new ColorValue(0f, 0f, 0f, alpha);
            }
            return new ColorValue(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);
        }

        /// <summary>Hue, saturation and value (brightness), each from 0 to 1.</summary>
        public static ColorValue FromHsva(float hue, float saturation, float value, float alpha)
        {
            float h = (hue - (float)Math.Floor(hue)) * 6f;
            float c = value * saturation;
            float x = c * (1f - Math.Abs(h % 2f - 1f));
            float r, g, b;
            if (h < 1f) { r = c; g = x; b = 0f; }
            else if (h < 2f) { r = x; g = c; b = 0f; }
            else if (h < 3f) { r = 0f; g = c; b = x; }
            else if (h < 4f) { r = 0f; g = x; b = c; }
            else if (h < 5f) { r = x; g = 0f; b = c; }
            else { r = c; g = 0f; b = x; }
            float m = value - c;
            return new ColorValue(r + m, g + m, b + m, alpha);
        }

        /// <summary>Hue, saturation and brightness, each from 0 to 1 (the same as HSV).</summary>
        public static ColorValue FromHsba(float hue, float saturation, float brightness, float alpha) => FromHsva(hue, saturation, brightness, alpha);

        public ColorValue WithAlpha(float newAlpha) => new ColorValue(red, green, blue, newAlpha);

        private static float Clamp(float v)
        {
            if (float.IsNaN(v) || v < 0f)
            {
                return 0f;
            }
            return v > 1f ? 1f : v;
        }

        public bool Equals(ColorValue other) => red == other.red && green == other.green && blue == other.blue && alpha == other.alpha;

        public override bool Equals(object obj) => obj is ColorValue other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(red, green, blue, alpha);

        public static bool operator ==(ColorValue x, ColorValue y) => x.Equals(y);

        public static bool operator !=(ColorValue x, ColorValue y) => !x.Equals(y);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "rgba({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", red, green, blue, alpha);
    }
}
