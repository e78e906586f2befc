namespace D
{
    /// <summary>The image set of an appearance.</summary>
    public class ThemeImages
    {
        public AppearanceMode Mode { get; }

        public ThemeImages(AppearanceMode mode)
        {
            Mode = mode;
        }
    }
}
