/*
 * Extension methods on IQualityDefPS that turn latency, jitter and loss readings into penalties
 * and subtract them from 100. Each metric goes through the same piecewise-linear Penalty with its
 * factor's tolerance and good and bad multiples.
 */
using Seldevel.Model;

namespace DataCollection
{
    public static class QualityScoreCalculator
    {
        public static float ComputeScore(this IQualityDefPS definition, float latency, float jitter, float loss)
        {
            float jitterPenalty = 0;

            var latencyPenalty = Penalty(latency, definition.LatencyFactor.Tolerance, definition.LatencyFactor.GoodMultiple, definition.LatencyFactor.BadMultiple);
            // A NaN jitter adds no penalty, while latency and loss are always penalized as given.
            if (!float.IsNaN(jitter))
                jitterPenalty = Penalty(jitter, definition.JitterFactor.Tolerance, definition.JitterFactor.GoodMultiple, definition.JitterFactor.BadMultiple);
            var lossPenalty = Penalty(loss, definition.PacketLossFactor.Tolerance, definition.PacketLossFactor.GoodMultiple, definition.PacketLossFactor.BadMultiple);

            return 100 - latencyPenalty - jitterPenalty - lossPenalty;
        }

        public static float ScoreJitter(this IQualityDefPS definition, float value) => Penalty(value, definition.JitterFactor.Tolerance, definition.JitterFactor.GoodMultiple, definition.JitterFactor.BadMultiple);
        public static float ScorePacketLoss(this IQualityDefPS definition, float value) => Penalty(value, definition.PacketLossFactor.Tolerance, definition.PacketLossFactor.GoodMultiple, definition.PacketLossFactor.BadMultiple);
        public static float ScoreLatency(this IQualityDefPS definition, float value) => Penalty(value, definition.LatencyFactor.Tolerance, definition.LatencyFactor.GoodMultiple, definition.LatencyFactor.BadMultiple);

        /// <summary>
        /// A tolerance of zero or less disables the penalty. Each unit up to the tolerance costs
        /// goodMultiple and each unit beyond it costs badMultiple: tolerance 5, multiples 0 and 1,
        /// and value 8 give 5×0 + 3×1 = 3.
        /// </summary>
        internal static float Penalty(float value, float tolerance, float goodMultiple, float badMultiple)
        {
            if (tolerance <= 0)
                return 0;

            float penalty = 0;
            if (value > tolerance)
            {
                penalty = tolerance * goodMultiple;
                penalty += (value - tolerance) * badMultiple;
            }
            else
                penalty = value * goodMultiple;

            return penalty;
        }
    }
}
