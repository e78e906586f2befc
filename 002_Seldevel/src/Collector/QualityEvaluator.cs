using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using DataCollection;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The base of the four quality evaluators of a collector: it slides the definition's sampling
    /// window over a host's samples (<see cref="QualitySampler"/>) and turns each scored window into
    /// an event carrying the window's totals.
    /// </summary>
    public abstract class QualityEvaluator : QualitySampler
    {
        protected QualityEvaluator(IQualityDefPS definition) : base(definition)
        {
        }

        /// <summary>Scores the samples of host <paramref name="channel"/> between two times.</summary>
        public Task EvaluateAsync(CollectorService collector, Profiler profiler, int channel, DateTime start, DateTime end, CancellationToken token)
        {
            return SampleAsync(collector, profiler, channel, start, end, token);
        }

        /// <summary>The window [from, to] as an event with the sampler's running totals.</summary>
        protected QualityEventPS CreateEvent(DateTime from, DateTime to, float score)
        {
            return new QualityEventPS
            {
                StartTime = from,
                PeriodSeconds = (float)(to - from).TotalSeconds,
                SampleSizeSeconds = (float)SampleSize.TotalSeconds,
                TotalLatency = latencySum,
                LatencyCount = LatencySampleCount,
                TotalJitter = jitterSum,
                JitterCount = JitterSampleCount,
                // the sampler counts lost samples in GoodSampleCount (it is the loss numerator)
                LostPacketCount = GoodSampleCount,
                QualityScore = score
            };
        }

        /// <summary>The category of a score: Good from the warning score up, Fair from the bad score up, else Poor.</summary>
        protected QualityCategoryPS Categorize(float score)
        {
            if (score >= QualityDefinition.WarningScore)
            {
                return QualityCategoryPS.Good;
            }
            if (score >= QualityDefinition.BadScore)
            {
                return QualityCategoryPS.Fair;
            }
            return QualityCategoryPS.Poor;
        }
    }

    /// <summary>The periods whose quality score stays below a threshold (adjacent windows joined into one event).</summary>
    public class ThresholdEventEvaluator : QualityEvaluator
    {
        private readonly float threshold;
        private readonly List<IQualityEventPS> events = new List<IQualityEventPS>();
        private QualityEventPS current;

        public ThresholdEventEvaluator(IQualityDefPS definition, float threshold) : base(definition)
        {
            this.threshold = threshold;
        }

        public IList<IQualityEventPS> GetEvents()
        {
            return events;
        }

        protected override void RecordWindow(DateTime from, DateTime to, float latency, float jitter, TimeSpan duration, float score)
        {
            if (score >= threshold)
            {
                current = null;
                return;
            }
            if (current == null || from > current.StartTime.AddSeconds(current.PeriodSeconds))
            {
                current = CreateEvent(from, to, score);
                events.Add(current);
                return;
            }
            // the window overlaps the running event: extend it and keep its lowest score
            current.PeriodSeconds = (float)(to - current.StartTime).TotalSeconds;
            current.TotalLatency = latencySum;
            current.LatencyCount = LatencySampleCount;
            current.TotalJitter = jitterSum;
            current.JitterCount = JitterSampleCount;
            current.LostPacketCount = Math.Max(current.LostPacketCount, GoodSampleCount);
            current.QualityScore = Math.Min(current.QualityScore, score);
        }

        protected override void RecordGap(DateTime time)
        {
            current = null;
        }
    }

    /// <summary>The window with the best quality score.</summary>
    public class QualityEventEvaluator : QualityEvaluator
    {
        public QualityEventEvaluator(IQualityDefPS definition) : base(definition)
        {
        }

        /// <summary>The best window (null when no window had enough samples).</summary>
        public IQualityEventPS Result { get; private set; }

        protected override void RecordWindow(DateTime from, DateTime to, float latency, float jitter, TimeSpan duration, float score)
        {
            if (Result == null || score > Result.QualityScore)
            {
                Result = CreateEvent(from, to, score);
            }
        }

        protected override void RecordGap(DateTime time)
        {
        }
    }

    /// <summary>The window with the worst quality score, when it is below a threshold.</summary>
    public class ThresholdTransitionEvaluator : QualityEvaluator
    {
        private readonly float threshold;

        public ThresholdTransitionEvaluator(float threshold, IQualityDefPS definition) : base(definition)
        {
            this.threshold = threshold;
        }

        /// <summary>The worst window below the threshold (null when none was).</summary>
        public IQualityEventPS Result { get; private set; }

        protected override void RecordWindow(DateTime from, DateTime to, float latency, float jitter, TimeSpan duration, float score)
        {
            if (score < threshold && (Result == null || score < Result.QualityScore))
            {
                Result = CreateEvent(from, to, score);
            }
        }

        protected override void RecordGap(DateTime time)
        {
        }
    }

    /// <summary>The periods of one quality category (Good, Fair, Poor) in time order; a gap ends a period.</summary>
    public class QualityTransitionEvaluator : QualityEvaluator
    {
        private readonly List<IQualityTransitionPS> transitions = new List<IQualityTransitionPS>();
        private QualityTransitionPS current;

        public QualityTransitionEvaluator(IQualityDefPS definition) : base(definition)
        {
        }

        public IList<IQualityTransitionPS> GetTransitions()
        {
            return transitions;
        }

        protected override void RecordWindow(DateTime from, DateTime to, float latency, float jitter, TimeSpan duration, float score)
        {
            QualityCategoryPS category = Categorize(score);
            DateTime end = to + duration;
            if (current != null && current.Category == category)
            {
                current.PeriodSeconds = (float)(end - current.StartTime).TotalSeconds;
                return;
            }
            DateTime begin = from;
            if (current != null)
            {
                // the new category starts where the last one ends
                begin = current.StartTime.AddSeconds(current.PeriodSeconds);
                if (begin > to)
                {
                    begin = to;
                    current.PeriodSeconds = (float)(begin - current.StartTime).TotalSeconds;
                }
            }
            current = new QualityTransitionPS { StartTime = begin, Category = category, PeriodSeconds = (float)(end - begin).TotalSeconds };
            transitions.Add(current);
        }

        protected override void RecordGap(DateTime time)
        {
            if (current != null && time > current.StartTime.AddSeconds(current.PeriodSeconds))
            {
                current.PeriodSeconds = (float)(time - current.StartTime).TotalSeconds;
            }
            current = null;
        }
    }
}
