namespace D
{
    /// <summary>The system appearance the views draw for.</summary>
    public enum AppearanceMode
    {
        Light,
        Dark
    }

    public static class AppearanceModeExtensions
    {
        /// <summary>The style tables of Events (Technique.cs) take Visible for the dark appearance.</summary>
        public static Events.Visibility ToVisibility(this AppearanceMode mode)
        {
            return mode == AppearanceMode.Dark ? Events.Visibility.Visible : Events.Visibility.Hidden;
        }
    }
}
