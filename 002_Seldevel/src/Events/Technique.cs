/*
 * Turns a Visibility value into concrete colors for buttons, windows, toolbars, plots and grids.
 * StyleSet's constructor calls LoadStyles, which builds one instance of each style class from the
 * same visibility. Calling LoadStyles again replaces all five objects together, while the public
 * setters swap a single one. The button, window, plot and toolbar constructors test only for
 * Visibility.Visible and send every other value to their alternative branch, so a style object
 * only picks among colors prepared in ColorPalette or in static fields.
 */
using Caching;
using App.Strings;

namespace Events
{
    /// <summary>
    /// Saves colors, thus they are not computed over and over again.
    /// </summary>
    public class StyleSet
    {
        private ButtonStyle button;
        private WindowStyle window;
        private ToolbarStyle toolbar;
        private PlotStyle plot;
        private GridStyle grid;
        /// <summary>
        /// Builds the styles immediately, so every property holds an object right after
        /// construction.
        /// </summary>
        public StyleSet(Visibility visibility)
        {
            LoadStyles(visibility);
        }
        /// <summary>
        /// Rebuilds all five styles for the given visibility and discards any objects set through
        /// the properties. Callers still holding an earlier style object keep its old colors,
        /// because those fields are read-only.
        /// </summary>
        public void LoadStyles(Visibility visibility)
        {
            Button = new ButtonStyle(visibility);
            Window = new WindowStyle(visibility);
            Toolbar = new ToolbarStyle(visibility);
            // The chart type is always Option6 here, so with Visibility.Visible the plot gets
            // DeepGreen, OliveBrown and MaroonBrown series colors rather than the Option4 set.
            Plot = new PlotStyle(visibility, ChartType.Option6);
            Grid = new GridStyle(visibility);
        }
        public ButtonStyle Button
        {
            get { return button; }
            set { button = value; }
        }
        public WindowStyle Window
        {
            get { return window; }
            set { window = value; }
        }
        public ToolbarStyle Toolbar
        {
            get { return toolbar; }
            set { toolbar = value; }
        }
        public PlotStyle Plot
        {
            get { return plot; }
            set { plot = value; }
        }
        public GridStyle Grid
        {
            get { return grid; }
            set { grid = value; }
        }
    }
    public class ButtonStyle
    {
        public readonly ColorValue Background;
        public readonly ColorValue Foreground;
        public readonly ColorValue Border;
        /// <summary>
        /// Internal, so only code in this assembly, such as StyleSet.LoadStyles, can create button
        /// styles. Visible picks Emerald, Gold and Salmon, and any other value picks SoftGreen,
        /// Amber and Coral.
        /// </summary>
        internal ButtonStyle(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                Background = ColorPalette.Emerald;
                Foreground = ColorPalette.Gold;
                Border = ColorPalette.Salmon;
            }
            else
            {
                Background = ColorPalette.SoftGreen;
                Foreground = ColorPalette.Amber;
                Border = ColorPalette.Coral;
            }
        }
    }
    public class GridStyle
    {
        /// <summary>
        /// Shared by every GridStyle instance and created once during GridStyle's type
        /// initialization.
        /// </summary>
        public static readonly ColorValue DefaultLine = ColorValue.FromRgba(2, 130, 1);
        public static readonly ColorValue HighlightLine = ColorValue.FromRgba(255, 165, 0);
        public readonly ColorValue LineColor;
        public readonly ColorValue BandColor;
        /// <summary>
        /// The visibility argument is not read, so every grid gets HighlightLine for lines and
        /// DefaultLine for bands, whatever StyleSet passes.
        /// </summary>
        public GridStyle(Visibility visibility)
        {
            LineColor = HighlightLine;
            BandColor = DefaultLine;
        }
    }
    public class WindowStyle
    {
        public readonly ColorValue TitleColor;
        public readonly ColorValue TitleTextColor;
        public readonly ColorValue BorderColor;
        public readonly ColorValue ContentColor;
        public readonly ColorValue HoverColor;
        public readonly ColorValue FocusColor;
        public readonly ColorValue ShadowColor;
        public readonly ColorValue ActiveColor;
        public readonly ColorValue InactiveColor;
        public readonly ColorValue DisabledColor;
        /// <summary>
        /// Each branch sets nine of the ten read-only fields; the tenth, ShadowColor, is set once
        /// after the branch.
        /// </summary>
        public WindowStyle(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                TitleColor = ColorPalette.DeepGreen;
                TitleTextColor = ColorPalette.OliveBrown;
                BorderColor = ColorPalette.MaroonBrown;
                ContentColor = ColorPalette.StrongBlue;
                HoverColor = ColorPalette.Burgundy;
                // PrimaryAlert is an alias of TranslucentRed, so FocusColor ends up with the same
                // color as in the non-Visible branch.
                FocusColor = ColorPalette.PrimaryAlert;
                ActiveColor = ColorPalette.Cyan;
                InactiveColor = ColorPalette.TranslucentLight;
                DisabledColor = ColorPalette.SecondaryShade;
            }
            else
            {
                TitleColor = ColorPalette.PaleGreen;
                TitleTextColor = ColorPalette.PaleOrange;
                BorderColor = ColorPalette.PalePink;
                ContentColor = ColorPalette.NearBlack;
                HoverColor = ColorPalette.DefaultPink;
                FocusColor = ColorPalette.TranslucentRed;
                ActiveColor = ColorPalette.TranslucentBlue;
                InactiveColor = ColorPalette.TranslucentDark;
                DisabledColor = ColorPalette.PrimaryShade;
            }
            // Assigned outside the branch so both visibility cases share it. SecondaryAlert is
            // itself TranslucentRed, the same value FocusColor gets.
            ShadowColor = ColorPalette.SecondaryAlert;
        }
    }
    
    public class PlotStyle
    {
        /// <summary>
        /// Static fields are initialized in textual order during PlotStyle's type initialization.
        /// PrimaryFill and AccentFill take their RGB part from StringTable with alpha 1, so an
        /// exception there becomes a TypeInitializationException on PlotStyle.
        /// </summary>
        internal static readonly ColorValue PrimaryFill = ColorValue.FromRgba(StringTable.GetPrimaryFillColor(), 1f);
        internal static readonly ColorValue SecondaryText = ColorPalette.DarkGrey;
        internal static readonly ColorValue AccentFill = ColorValue.FromRgba(StringTable.GetString65(), 1f);
        internal static readonly ColorValue AccentText = ColorValue.FromHsva(0f, 0f, 0.75f, 1f);
        internal static readonly ColorValue BlackFill = ColorValue.FromRgba(0, 0, 0);
        internal static readonly ColorValue WhiteFill = ColorValue.FromRgba(255, 255, 255);

        public static readonly ColorValue MutedFill = ColorValue.FromRgba(190f, 190, 190, 0.15f);
        public static readonly ColorValue MutedText = ColorValue.FromRgba(9f, 9, 9, 0.15f);

        public readonly ColorValue SeriesColor;
        public readonly ColorValue SeriesTextColor;
        public readonly ColorValue SeriesBorderColor;
        public readonly ColorValue AxisColor;
        public readonly ColorValue AxisTextColor;
        public readonly ColorValue GridLineColor;
        public readonly ColorValue GridTextColor;
        public readonly ColorValue LabelColor;
        public readonly ColorValue LabelTextColor;
        public readonly ColorValue MarkerColor;
        /// <summary>
        /// Defaults to Option6 when no chart type is given. The chart type matters only for
        /// Visible: Option4 selects ForestGreen, DarkOlive and DarkMaroon, and every other value
        /// selects DeepGreen, OliveBrown and MaroonBrown. The non-Visible branch ignores it.
        /// </summary>
        public PlotStyle(Visibility visibility, ChartType chartType = ChartType.Option6)
        {
            if (visibility == Visibility.Visible)
            {
                if (chartType == ChartType.Option4)
                {
                    SeriesColor = ColorPalette.ForestGreen;
                    SeriesTextColor = ColorPalette.DarkOlive;
                    SeriesBorderColor = ColorPalette.DarkMaroon;
                }
                else
                {
                    SeriesColor = ColorPalette.DeepGreen;
                    SeriesTextColor = ColorPalette.OliveBrown;
                    SeriesBorderColor = ColorPalette.MaroonBrown;
                }
                AxisColor = ColorPalette.StrongBlue;
                AxisTextColor = ColorPalette.RedOrange;
                // Grid and label colors come from PlotStyle's own static fields. For example,
                // Visible pairs a WhiteFill label with MutedText at alpha 0.15, while the other
                // branch pairs BlackFill with MutedFill.
                GridLineColor = SecondaryText;
                GridTextColor = AccentText;
                LabelColor = WhiteFill;
                LabelTextColor = MutedText;
                MarkerColor = ColorPalette.Charcoal;
            }
            else
            {
                SeriesColor = ColorPalette.PaleGreen;
                SeriesTextColor = ColorPalette.PaleOrange;
                SeriesBorderColor = ColorPalette.PalePink;
                AxisColor = ColorPalette.NearBlack;
                AxisTextColor = ColorPalette.Red;
                GridLineColor = PrimaryFill;
                GridTextColor = AccentFill;
                LabelColor = BlackFill;
                LabelTextColor = MutedFill;
                MarkerColor = ColorPalette.LightGrey;
            }
        }
    }
    public class ToolbarStyle
    {
        public readonly ColorValue IconColor;
        public readonly ColorValue IconHoverColor;
        public readonly ColorValue IconPressedColor;
        public readonly ColorValue IconDisabledColor;
        /// <summary>
        /// Visible uses Tangerine for both IconColor and IconDisabledColor, since DefaultTangerine
        /// aliases Tangerine. Other values draw on the StringTable-based shades, TranslucentWhite
        /// and DefaultBackground.
        /// </summary>
        public ToolbarStyle(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                IconColor = ColorPalette.Tangerine;
                IconHoverColor = ColorPalette.Graphite;
                IconPressedColor = ColorPalette.Slate;
                IconDisabledColor = ColorPalette.DefaultTangerine;
            }
            else
            {
                IconColor = ColorPalette.TertiaryShade;
                IconHoverColor = ColorPalette.TranslucentWhite;
                IconPressedColor = ColorPalette.AccentShade;
                IconDisabledColor = ColorPalette.DefaultBackground;
            }
        }
    }
}
