using GraphWidgets;

namespace AppShell
{
    /// <summary>
    /// The graphs' theme: at launch the system appearance is read once and followed from then on, so
    /// the first graph drawn already has the light or dark brushes (<see cref="DarkModeDetector"/>).
    /// </summary>
    public static class GraphStyles
    {
        public static D.AppearanceMode Appearance => DarkModeDetector.GetAppearanceMode();

        public static void Initialize()
        {
            DarkModeDetector.IsDarkModeEnabled();
        }
    }
}
