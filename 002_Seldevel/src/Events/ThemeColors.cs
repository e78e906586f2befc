namespace Events
{
    /// <summary>
    /// The colours of a saved trace image (light appearance), taken from the style tables in Technique.cs
    /// where one fits: the latency levels from ButtonStyle, the bands from PlotStyle.
    /// </summary>
    public static class ThemeColors
    {
        private static readonly ButtonStyle LightLevels = new ButtonStyle(Visibility.Hidden);
        private static readonly PlotStyle LightPlot = new PlotStyle(Visibility.Hidden);

        public static readonly ColorValue ScreenshotBackground = PlotStyle.WhiteFill;

        /// <summary>Latency below the warning level (green).</summary>
        public static readonly ColorValue LatencyGood = LightLevels.Background;

        /// <summary>Latency between the warning and the critical level (yellow).</summary>
        public static readonly ColorValue LatencyWarning = LightLevels.Foreground;

        /// <summary>Latency above the critical level (red).</summary>
        public static readonly ColorValue LatencyCritical = LightLevels.Border;

        /// <summary>The band behind the hop bars below the warning level.</summary>
        public static readonly ColorValue BarGood = LightPlot.SeriesColor;

        /// <summary>The band behind the hop bars between the warning and the critical level.</summary>
        public static readonly ColorValue BarWarning = LightPlot.SeriesTextColor;

        /// <summary>The band behind the hop bars above the critical level.</summary>
        public static readonly ColorValue BarCritical = LightPlot.SeriesBorderColor;

        /// <summary>The margins around a time graph.</summary>
        public static readonly ColorValue GraphMargin = ColorValue.FromHsba(0f, 0f, 0.96f, 1f);

        /// <summary>Idle rows and gaps in a time graph.</summary>
        public static readonly ColorValue Inactive = ColorValue.FromHsba(0f, 0f, 0.6f, 0.5f);

        /// <summary>The ticks of the time axis.</summary>
        public static readonly ColorValue AxisTick = ColorValue.FromHsba(0f, 0f, 0.5f, 1f);

        /// <summary>The frame lines of a time graph.</summary>
        public static readonly ColorValue GraphFrame = ColorValue.FromHsba(0f, 0f, 0.6f, 1f);

        /// <summary>The packet-loss scale figure beside a time graph.</summary>
        public static readonly ColorValue PacketLossText = ColorValue.PacketLoss();

        /// <summary>The packet-loss axis title beside a time graph.</summary>
        public static readonly ColorValue PacketLossLabel = ColorValue.PacketLoss();

        /// <summary>The dashed latency grid lines of a time graph for the given appearance (Visible is dark).</summary>
        public static ColorValue GetGridLine(Visibility visibility)
        {
            return visibility == Visibility.Hidden ? LightPlot.GridLineColor : new PlotStyle(visibility).GridLineColor;
        }
    }
}
