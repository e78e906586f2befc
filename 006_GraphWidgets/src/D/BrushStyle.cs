using Events;

namespace D
{
    /// <summary>
    /// The latency bands of an appearance: behind the hop bars (critical, warning, good) and the dashed grid line
    /// of the time graphs. The macOS drawing code (001) calls it StrokeTheme.
    /// </summary>
    public class BrushStyle
    {
        /// <summary>The dashed latency grid line of a time graph.</summary>
        public static readonly ColorValue Ne = ThemeColors.GetGridLine(Visibility.Hidden);

        /// <summary>Above the critical level.</summary>
        public readonly ColorValue Ng;

        /// <summary>Between the warning and the critical level.</summary>
        public readonly ColorValue NG;

        /// <summary>Below the warning level.</summary>
        public readonly ColorValue Nf;

        public AppearanceMode Mode { get; }

        public C.AccentStyle Accent { get; }

        public BrushStyle(AppearanceMode mode, C.AccentStyle accent)
        {
            Mode = mode;
            Accent = accent;
            var plot = new PlotStyle(mode.ToVisibility(), accent == C.AccentStyle.Mac ? Caching.ChartType.Option4 : Caching.ChartType.Option6);
            Ng = plot.SeriesBorderColor;
            NG = plot.SeriesTextColor;
            Nf = plot.SeriesColor;
        }
    }
}
