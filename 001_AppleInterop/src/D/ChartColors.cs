using Events;

namespace D
{
    /// <summary>The default colours of the latency graph and the row indicator (light appearance).</summary>
    public static class ChartColors
    {
        private static readonly PlotStyle LightPlot = new PlotStyle(Visibility.Hidden);

        /// <summary>The time-tick line.</summary>
        public static readonly ColorValue le = ThemeColors.AxisTick;

        /// <summary>The time graph band above the critical level.</summary>
        public static readonly ColorValue lA = LightPlot.SeriesBorderColor;

        /// <summary>The time graph band between the warning and the critical level.</summary>
        public static readonly ColorValue LZ = LightPlot.SeriesTextColor;

        /// <summary>The time graph band below the warning level.</summary>
        public static readonly ColorValue LY = LightPlot.SeriesColor;

        /// <summary>Gaps in a time graph and the overlay of an idle row.</summary>
        public static readonly ColorValue lj = ThemeColors.Inactive;

        /// <summary>Packet-loss marks.</summary>
        public static readonly ColorValue ln = ColorValue.PacketLoss();

        /// <summary>The tick above a time label.</summary>
        public static readonly ColorValue lg = ThemeColors.AxisTick;

        /// <summary>The row indicator band above the critical level.</summary>
        public static readonly ColorValue lD = ThemeColors.BarCritical;

        /// <summary>The row indicator band between the warning and the critical level.</summary>
        public static readonly ColorValue lc = ThemeColors.BarWarning;

        /// <summary>The row indicator band below the warning level.</summary>
        public static readonly ColorValue lC = ThemeColors.BarGood;

        /// <summary>The text colour of a role.</summary>
        public static ColorValue e(ColorRole role)
        {
            switch (role)
            {
                case ColorRole.Secondary:
                    return ColorValue.FromHsba(0f, 0f, 0.5f, 1f);
                default:
                    return ColorValue.FromHsba(0f, 0f, 0.25f, 1f);
            }
        }
    }
}
