using Events;

namespace D
{
    /// <summary>Colours the grid rows and the image export make.</summary>
    public static class DisplayPreferences
    {
        /// <summary>A colour from hue, saturation, brightness and alpha (0 to 1).</summary>
        public static ColorValue CreateColor(float hue, float saturation, float brightness, float alpha) => ColorValue.FromHsba(hue, saturation, brightness, alpha);

        /// <summary>A colour from hue, saturation, brightness and alpha (0 to 1).</summary>
        public static ColorValue MakeColor(float hue, float saturation, float brightness, float alpha) => CreateColor(hue, saturation, brightness, alpha);

        /// <summary>The text of the watermark under an exported window image.</summary>
        public static ColorValue WatermarkColor() => ColorValue.FromHsba(0f, 0f, 0.25f, 1f);
    }
}
