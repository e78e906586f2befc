namespace C
{
    /// <summary>The accent of the graph bands: the default one, or the one of the Mac platform.</summary>
    public enum AccentStyle
    {
        Default,
        Mac
    }
}
