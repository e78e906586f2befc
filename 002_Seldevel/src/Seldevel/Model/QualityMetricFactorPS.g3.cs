using DataCollection;

namespace Seldevel.Model
{
    /// <summary>
    /// The operations <see cref="QualityProfile"/> calls on its latency, jitter and packet-loss factors:
    /// <c>A()</c> brings a factor read from JSON back into range, <c>A(value)</c> is the score penalty of a
    /// measured value (the same rule <see cref="QualityScoreCalculator"/> applies to a quality definition).
    /// </summary>
    public static class QualityMetricFactorPSExtensions
    {
        public static void A(this QualityMetricFactorPS factor)
        {
            factor.Tolerance = Sanitize(factor.Tolerance);
            factor.GoodMultiple = Sanitize(factor.GoodMultiple);
            factor.BadMultiple = Sanitize(factor.BadMultiple);
        }

        public static float A(this QualityMetricFactorPS factor, float value) =>
            factor == null ? 0 : QualityScoreCalculator.Penalty(value, factor.Tolerance, factor.GoodMultiple, factor.BadMultiple);

        private static float Sanitize(float value) => float.IsNaN(value) || value < 0 ? 0 : value;
    }
}
