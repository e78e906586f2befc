/*
 * Defines a fixed set of shared colors as static read-only fields, built once when the class is
 * initialized and then read by the style classes in Technique.cs. Most entries come from integer
 * RGB components. A few come from hue, saturation, value and alpha, or take their RGB part from
 * StringTable calls. Several are aliases that reuse another field's value, and because static
 * field initializers run in the order they appear, each alias must stay below the field it copies.
 */
using App.Strings;

namespace Events
{
    /// <summary>
    /// List of colors
    /// </summary>
    public class ColorPalette
    {
        public static readonly ColorValue DefaultColor = ColorValue.Default;

        public static readonly ColorValue DarkGrey = ColorValue.FromRgba(75, 75, 75);
        public static readonly ColorValue PaleGreen = ColorValue.FromRgba(224, 240, 215);
        public static readonly ColorValue PaleOrange = ColorValue.FromRgba(255, 236, 207);
        public static readonly ColorValue PalePink = ColorValue.FromRgba(254, 210, 206);

        public static readonly ColorValue DeepGreen = ColorValue.FromRgba(59, 94, 54);
        public static readonly ColorValue OliveBrown = ColorValue.FromRgba(115, 98, 44);
        public static readonly ColorValue MaroonBrown = ColorValue.FromRgba(106, 61, 60);
        
        public static readonly ColorValue ForestGreen = ColorValue.FromRgba(46, 77, 41);
        public static readonly ColorValue DarkOlive = ColorValue.FromRgba(95, 80, 33);
        public static readonly ColorValue DarkMaroon = ColorValue.FromRgba(86, 46, 45);

        /// <summary>
        /// NearBlack and StrongBlue are built from hue, saturation, value and alpha instead of RGB.
        /// Both use hue 0 and saturation 0 and differ only in the value component, which is 0.1
        /// here and 0.9 on the next line.
        /// </summary>
        public static readonly ColorValue NearBlack = ColorValue.FromHsva(0f, 0f, 0.1f, 1f);
        public static readonly ColorValue StrongBlue = ColorValue.FromHsva(0f, 0f, 0.9f, 1f);

        public static readonly ColorValue Red = ColorValue.FromRgba(255, 0, 0);
        public static readonly ColorValue RedOrange = ColorValue.FromRgba(255, 38, 0);

        public static readonly ColorValue LightGrey = ColorValue.FromRgba(205, 205, 205);
        public static readonly ColorValue Charcoal = ColorValue.FromRgba(50, 50, 50);

        public static readonly ColorValue LightPink = ColorValue.FromRgba(255, 182, 193);
        /// <summary>
        /// Uses the same components as LightPink, 255, 182 and 193.
        /// </summary>
        public static readonly ColorValue BlushPink = ColorValue.FromRgba(255, 182, 193);

        public static readonly ColorValue SoftGreen = ColorValue.FromRgba(165, 212, 134);
        public static readonly ColorValue Amber = ColorValue.FromRgba(255, 204, 99);
        public static readonly ColorValue Coral = ColorValue.FromRgba(251, 99, 81);
        public static readonly ColorValue Emerald = ColorValue.FromRgba(55, 206, 94);
        public static readonly ColorValue Gold = ColorValue.FromRgba(251, 209, 29);
        public static readonly ColorValue Salmon = ColorValue.FromRgba(254, 123, 119);
        public static readonly ColorValue TranslucentRed = ColorValue.FromRgba(1, 0, 0, 0.8f);
        /// <summary>
        /// PrimaryAlert and SecondaryAlert both take TranslucentRed's value. If either line moved
        /// above TranslucentRed, it would read that field's default value, because static
        /// initializers run top to bottom.
        /// </summary>
        public static readonly ColorValue PrimaryAlert = TranslucentRed;
         
        public static readonly ColorValue SecondaryAlert = TranslucentRed;
        public static readonly ColorValue TranslucentBlue = ColorValue.FromRgba(0, 0, 1, 0.8f);
        public static readonly ColorValue Cyan = ColorValue.FromRgba(0, 172, 218);
        public static readonly ColorValue TranslucentDark = ColorValue.FromRgba(0.2f, 0.2f, 0.2f, 0.8f);
        public static readonly ColorValue TranslucentLight = ColorValue.FromRgba(0.8f, 0.8f, 0.8f, 0.8f);

        public static readonly ColorValue Burgundy = ColorValue.FromRgba(122, 46, 43);

        public static readonly ColorValue DefaultPink = LightPink;
        /// <summary>
        /// These four shades take their RGB part from StringTable calls, with alpha fixed at 1. The
        /// calls run during type initialization, so an exception from any of them surfaces as a
        /// TypeInitializationException when ColorPalette is accessed.
        /// </summary>
        public static readonly ColorValue PrimaryShade = ColorValue.FromRgba(StringTable.GetPrimaryShadeColor(), 1);
        public static readonly ColorValue SecondaryShade = ColorValue.FromRgba(StringTable.GetSecondaryShadeColor(), 1);
        public static readonly ColorValue TertiaryShade = ColorValue.FromRgba(StringTable.GetTertiaryShadeColor(), 1);
        public static readonly ColorValue TranslucentWhite = ColorValue.FromRgba(1f, 1, 1, 0.75f);
        public static readonly ColorValue AccentShade = ColorValue.FromRgba(StringTable.GetAccentShadeColor(), 1);

        public static readonly ColorValue DefaultBackground = ColorValue.CreateDefault();
        public static readonly ColorValue Tangerine = ColorValue.FromRgba(254, 122, 90);

        public static readonly ColorValue Graphite = ColorValue.FromRgba(65, 65, 65);
        public static readonly ColorValue Slate = ColorValue.FromRgba(124, 128, 123);

        /// <summary>
        /// Another alias that depends on declaration order: it must stay below Tangerine to receive
        /// its value.
        /// </summary>
        public static readonly ColorValue DefaultTangerine = Tangerine;
    }
}
