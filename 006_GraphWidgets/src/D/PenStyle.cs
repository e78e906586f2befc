using Events;

namespace D
{
    /// <summary>
    /// The marks of a hop row's latency graph for an appearance: the packet-loss bar, the min-max range line,
    /// the average circle and the line to the neighbouring hops, the last-latency cross. The macOS drawing code
    /// (001) calls it FillTheme.
    /// </summary>
    public class PenStyle
    {
        /// <summary>Packet-loss bar fill.</summary>
        public readonly ColorValue my;

        /// <summary>Packet-loss bar outline.</summary>
        public readonly ColorValue NB;

        /// <summary>The min-max range line.</summary>
        public readonly ColorValue Na;

        /// <summary>The average-latency circle and the line joining the hops.</summary>
        public readonly ColorValue mz;

        /// <summary>The last-latency cross.</summary>
        public readonly ColorValue NA;

        public AppearanceMode Mode { get; }

        public PenStyle(AppearanceMode mode)
        {
            Mode = mode;
            var window = new WindowStyle(mode.ToVisibility());
            my = window.HoverColor;
            NB = window.DisabledColor;
            Na = window.InactiveColor;
            mz = window.FocusColor;
            NA = window.ActiveColor;
        }
    }
}
