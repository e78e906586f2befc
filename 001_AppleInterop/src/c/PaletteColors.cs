namespace c
{
    /// <summary>Values the graph drawing skips.</summary>
    public static class PaletteColors
    {
        /// <summary>A sample with no latency value (the model's FloatComparer.NoValue).</summary>
        public static readonly float LQ = CacheEntries.FloatComparer.NoValue;
    }
}
