using Events;

namespace D
{
    /// <summary>Colours that follow the appearance: the latency levels of a grid cell and the time-graph axis text.</summary>
    public static class ThemeAttributes
    {
        /// <summary>Latency below the warning level.</summary>
        public static ColorValue A(AppearanceMode mode) => new ButtonStyle(mode.ToVisibility()).Background;

        /// <summary>Latency between the warning and the critical level.</summary>
        public static ColorValue a(AppearanceMode mode) => new ButtonStyle(mode.ToVisibility()).Foreground;

        /// <summary>Latency above the critical level.</summary>
        public static ColorValue B(AppearanceMode mode) => new ButtonStyle(mode.ToVisibility()).Border;

        /// <summary>The labels of a time graph's latency axis.</summary>
        public static ColorValue F(AppearanceMode mode) => new PlotStyle(mode.ToVisibility()).GridTextColor;
    }
}
