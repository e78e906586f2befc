namespace App.Common
{
    /// <summary>
    /// A neighbouring hop's reading as the row indicator draws it (SampleValue in 001): its latency (Scale)
    /// and how many rows away it is (Level).
    /// </summary>
    public partial class Reading
    {
        /// <summary>The latency (ms).</summary>
        public float a() => Scale;

        /// <summary>The distance in rows to the hop.</summary>
        public int A() => Level;

        /// <summary>Both null, or the same row distance and latencies within the tolerance.</summary>
        public static bool A(Reading v1, Reading v2, float tol) => NearlyEqual(v1, v2, tol);
    }
}
