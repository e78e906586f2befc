namespace a
{
    /// <summary>Tolerances for comparing measured values.</summary>
    public static class Comparers
    {
        /// <summary>Two latencies closer than this (ms) are the same for redrawing a row.</summary>
        public const float EL = 0.01f;
    }
}
