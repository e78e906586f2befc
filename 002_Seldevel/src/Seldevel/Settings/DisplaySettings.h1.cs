namespace Seldevel.Settings
{
    /// <summary>
    /// Whether each host row draws its jitter and route graphs, and the least height (pixels) a row
    /// must get before it does: with too little room per host the graphs are left out.
    /// </summary>
    public partial class DisplaySettings
    {
        [Setting(true)]
        public bool ShowJitterGraphs { get; set; }

        [Setting(100)]
        public int JitterHideHeight { get; set; }

        [Setting(true)]
        public bool ShowRouteGraph { get; set; }

        [Setting(150)]
        public int RouteHideHeight { get; set; }
    }
}
