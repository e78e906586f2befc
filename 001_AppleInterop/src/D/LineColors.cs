using Events;

namespace D
{
    /// <summary>The default colours of the marks of the latency graph and the row indicator (light appearance).</summary>
    public static class LineColors
    {
        private static readonly WindowStyle LightWindow = new WindowStyle(Visibility.Hidden);

        /// <summary>The latency bars of a time graph.</summary>
        public static readonly ColorValue mA = ColorValue.FromHsba(0f, 0f, 0.1f, 1f);

        /// <summary>Packet-loss bar fill.</summary>
        public static readonly ColorValue mD = LightWindow.HoverColor;

        /// <summary>Packet-loss bar outline.</summary>
        public static readonly ColorValue ml = LightWindow.DisabledColor;

        /// <summary>The average-latency circle and the line joining the hops.</summary>
        public static readonly ColorValue mI = LightWindow.FocusColor;

        /// <summary>The last-latency cross.</summary>
        public static readonly ColorValue mi = LightWindow.ActiveColor;
    }
}
