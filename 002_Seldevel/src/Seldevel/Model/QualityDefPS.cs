using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.Model
{
    /// <summary>
    /// A quality definition: how latency, packet loss and jitter over a sampling window make a
    /// score (100 is perfect), and the scores below which the quality is fair (WarningScore) or
    /// poor (BadScore). Definitions are found by id (<see cref="FindById"/>); the built-in one has id 0.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class QualityDefPS : IQualityDefPS
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public QualityMetricFactorPS LatencyFactor { get; set; }

        public QualityMetricFactorPS PacketLossFactor { get; set; }

        public QualityMetricFactorPS JitterFactor { get; set; }

        public float WarningScore { get; set; }

        public float BadScore { get; set; }

        public int SampleSizeMsec { get; set; }

        public int DropoutSizeMsec { get; set; }

        public int IgnoreTimeAfterNoDataMsec { get; set; }

        public QualityCategoryPS Categorize(float score)
        {
            if (float.IsNaN(score))
                return QualityCategoryPS.None;
            if (score < BadScore)
                return QualityCategoryPS.Poor;
            if (score < WarningScore)
                return QualityCategoryPS.Fair;
            return QualityCategoryPS.Good;
        }

        /// <summary>
        /// The built-in definition (id 0): a one-minute window; latency over 150 ms, loss over 1 %
        /// and jitter over 30 ms cost more per unit than values within them; fair under 70, poor under 50.
        /// </summary>
        public static QualityDefPS CreateDefault()
        {
            return new QualityDefPS
            {
                Id = 0,
                Name = string.Empty,
                LatencyFactor = new QualityMetricFactorPS { Tolerance = 150f, GoodMultiple = 0.05f, BadMultiple = 0.2f },
                PacketLossFactor = new QualityMetricFactorPS { Tolerance = 1f, GoodMultiple = 5f, BadMultiple = 10f },
                JitterFactor = new QualityMetricFactorPS { Tolerance = 30f, GoodMultiple = 0.2f, BadMultiple = 0.5f },
                WarningScore = 70f,
                BadScore = 50f,
                SampleSizeMsec = 60000,
                DropoutSizeMsec = 10000,
                IgnoreTimeAfterNoDataMsec = 5000,
            };
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, QualityDefPS> definitions = new Dictionary<int, QualityDefPS> { { 0, CreateDefault() } };

        /// <summary>Adds or replaces a definition under its id.</summary>
        public static void Register(QualityDefPS definition)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));
            lock (sync)
                definitions[definition.Id] = definition;
        }

        /// <summary>The definitions known, by id.</summary>
        public static IReadOnlyList<QualityDefPS> GetAll()
        {
            lock (sync)
                return definitions.Values.OrderBy(d => d.Id).ToList();
        }

        /// <summary>The definition of this id; the built-in one when none has it.</summary>
        public static QualityDefPS FindById(int id)
        {
            lock (sync)
            {
                if (definitions.TryGetValue(id, out var definition))
                    return definition;
                return definitions[0];
            }
        }
    }
}
