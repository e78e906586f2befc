namespace Seldevel.Collectors
{
    /// <summary>What kind of value a host statistic is.</summary>
    public enum StatCategory
    {
        /// <summary>A number that counts (samples, lost samples, hops).</summary>
        Count,

        /// <summary>A measure of the connection's quality (latency, packet loss).</summary>
        NumericQuality
    }
}
