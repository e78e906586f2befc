/*
 * Reports whether the system interface style is dark and hands out the matching prebuilt brush,
 * pen and image sets. The first query reads the style from user defaults and caches it. That same
 * first query subscribes to the distributed theme-change notification, so the cache is refreshed
 * whenever the theme changes. All theme getters go through GetAppearanceMode and share that one
 * cached flag.
 */
using Foundation;
using App.StringTables;

namespace GraphWidgets
{
    public static class DarkModeDetector
    {
        static bool? _darkModeEnabled;
        static bool IsDarkModeEnabledInternal()
        {
            var interfaceStyle = NSUserDefaults.StandardUserDefaults.StringForKey(StringCache.InterfaceStyleKey());
            // Only an exact, case-sensitive match with the dark style string counts as dark.
            return interfaceStyle == StringCache.DarkInterfaceStyle();
        }

        public static bool IsDarkModeEnabled()
        {
            if (!_darkModeEnabled.HasValue)
            { 
		// The observer is registered only while the flag is still unset, so there is a single
		// subscription; each later notification overwrites the cache directly.
		Foundation.NSDistributedNotificationCenter.GetDefaultCenter().AddObserver(new NSString(StringCache.InterfaceThemeChangedNotification()), _ => _darkModeEnabled = IsDarkModeEnabledInternal());
		_darkModeEnabled = IsDarkModeEnabledInternal();
	    }
            return _darkModeEnabled.Value;
        }

        public static D.AppearanceMode GetAppearanceMode()
        {
            if (!IsDarkModeEnabled())
                return D.AppearanceMode.Light;

            return D.AppearanceMode.Dark;
        }

        public static D.BrushStyle GetThemeSettings()
        {
            if (GetAppearanceMode() != D.AppearanceMode.Dark)
                  return lightBrushStyle;
            return darkBrushStyle;
        }
        public static D.PenStyle GetThemePalette()
        {
            if (GetAppearanceMode() != D.AppearanceMode.Dark)
                  return lightPenStyle;
            return darkPenStyle;
        }

        public static D.ThemeImages GetThemeImages()
        {
            if (GetAppearanceMode() != D.AppearanceMode.Dark)
                return lightThemeImages;
            return darkThemeImages;
        }

        /// <summary>
        /// The six theme objects are built once at type initialization, so every caller asking for
        /// the same mode gets the same shared instance.
        /// </summary>
        static D.BrushStyle lightBrushStyle = new D.BrushStyle(D.AppearanceMode.Light, C.AccentStyle.Default);
        static D.BrushStyle darkBrushStyle = new D.BrushStyle(D.AppearanceMode.Dark, C.AccentStyle.Default);
        
        static D.PenStyle lightPenStyle = new D.PenStyle(D.AppearanceMode.Light);
        static D.PenStyle darkPenStyle = new D.PenStyle(D.AppearanceMode.Dark);

        static D.ThemeImages lightThemeImages = new D.ThemeImages(D.AppearanceMode.Light);
        static D.ThemeImages darkThemeImages = new D.ThemeImages(D.AppearanceMode.Dark);
    }
}
