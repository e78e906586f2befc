/*
 * Slides a time window of SampleSize over one stream's samples and scores it. Running sums and
 * counts are kept for latency, for jitter between consecutive latencies and for samples where
 * FloatComparer.A holds; they grow at the newest sample, shrink at the oldest, and feed the
 * definition's ComputeScore. Subclasses get each step through RecordWindow when the window holds
 * enough counted samples, and through RecordGap otherwise and after the last sample. The counters
 * are instance fields that SampleAsync does not reset, so repeated calls on one instance keep
 * earlier totals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Caching;
using Seldevel.Model;
using Collector;
using App.Strings;

namespace DataCollection
{
    public abstract class QualitySampler
    {
        /// <summary>
        /// A window needs more than four counted samples, so at least five.
        /// </summary>
        private const int MinimumSampleCount = 4;
        private DateTime firstSampleTime;

        protected readonly TimeSpan SampleSize;
        protected readonly TimeSpan DropoutSize;
        protected readonly IQualityDefPS QualityDefinition;

        /// <summary>
        /// GoodSampleCount counts A-flagged samples; the latency and jitter pairs cover the other
        /// readings that are neither NaN nor C-flagged.
        /// </summary>
        protected int GoodSampleCount;
        protected int LatencySampleCount;
        protected int JitterSampleCount;
        protected float latencySum;
        protected float jitterSum;

        protected abstract void RecordWindow(DateTime from, DateTime to, float latency, float jitter, TimeSpan duration, float score);

        protected abstract void RecordGap(DateTime time);

        protected QualitySampler(IQualityDefPS definition)
        {
            QualityDefinition = definition;
            SampleSize = TimeSpan.FromMilliseconds(definition.SampleSizeMsec);
            DropoutSize = TimeSpan.FromMilliseconds(definition.DropoutSizeMsec);
        }

        public async Task SampleAsync(CollectorService collector, Profiler profiler, int streamIndex, DateTime from, DateTime to, CancellationToken cancellation)
        {
            // Item1 is the sample list or null, and Item2 to Item3 is the inclusive index span the
            // loop walks.
            var range = await BucketLoader.LoadSampleRangeAsync(collector, profiler, streamIndex, from, to, 1, TimeSpan.FromSeconds(0.5).Ticks, cancellation);

            // With no list, the load is retried inside a profiler scope and readSample falls back
            // to the profiler's timestamps; otherwise scope stays null, which using accepts.
            IDisposable scope = null;
            if (range.Item1 == null)
                scope = await profiler.EnterAsync(StringTable.GetString803(), new object[] { GetType().Name, from, to });

            using (scope)
            {
                if (range.Item1 == null)
                    range = await BucketLoader.LoadSampleRangeAsync(collector, profiler, streamIndex, from, to, 1, TimeSpan.FromSeconds(0.5).Ticks, cancellation);

                if (profiler.Timestamps().Count == 0 && range.Item1 == null) return;

                var interval = TimeSpan.FromTicks(TimeSpan.FromSeconds(0.5).Ticks);
                var intervalTicks = interval.Ticks;
                if (intervalTicks <= 0) return;

                // Caches each reference key's sequence, including a failed lookup stored as 0, but
                // only when the reference's c() is true.
                var sequenceByKey = new Dictionary<long, ushort>();

                (float, DateTime, TimeSpan) readSample(int index)
                {
                    var sample = range.Item1 == null ? profiler.Timestamps().c()[index] : range.Item1[index];
                    var sequence = (ushort)0;

                    if (!sequenceByKey.TryGetValue(sample.Reference().a(), out sequence))
                    {
                        if (sample.Reference().A(streamIndex, out sequence))
                        {
                            if (sample.Reference().c())
                                sequenceByKey.Add(sample.Reference().a(), sequence);
                        }
                        else
                        {
                            sequence = 0;
                            if (sample.Reference().c())
                                sequenceByKey.Add(sample.Reference().a(), sequence);
                        }
                    }

                    float value;
                    // Sequence 0, a missing value, or a value where C holds but A does not all
                    // become FloatComparer.LP.
                    if (sequence == 0 || !sample.Values().TryGetValue(sequence, out value))
                        value = FloatComparer.LP;
                    else if (FloatComparer.C(value) && !FloatComparer.A(value))
                        value = FloatComparer.LP;
                    return (value, sample.Time(), sample.Duration());
                }

                // start is the oldest index still in the window, and windowStart is that sample's
                // time.
                var start = range.Item2;
                var windowStart = readSample(start).Item2;
                var previousLatency = float.NaN;
                var lastEnd = default(DateTime);
                for (var index = start; index <= range.Item3; index++)
                {
                    var (latency, time, duration) = readSample(index);
                    if (firstSampleTime == default)
                        firstSampleTime = time;

                    // jitter stays NaN unless this reading counts as latency and the previous one
                    // is neither NaN nor C-flagged.
                    var jitter = float.NaN;
                    if (FloatComparer.A(latency))
                        GoodSampleCount++;
                    else if (!FloatComparer.C(latency) && !float.IsNaN(latency))
                    {
                        latencySum += latency;
                        LatencySampleCount++;
                        if (!float.IsNaN(previousLatency) && !FloatComparer.C(previousLatency))
                        {
                            jitter = Math.Abs(latency - previousLatency);
                            jitterSum += jitter;
                            JitterSampleCount++;
                        }
                    }

                    // With SampleSize 2 s and every sample counted at 0.5 s steps from t=0, at t=2
                    // the sample at 0 is dropped and the loop stops at 0.5. That leaves four
                    // samples, not more than MinimumSampleCount, so a gap is recorded.
                    if (time - windowStart >= SampleSize)
                    {
                        while (start < index)
                        {
                            var (oldLatency, oldTime, _) = readSample(start);
                            windowStart = oldTime;
                            if (time - oldTime < SampleSize)
                                break;

                            // The dropped sample's jitter was measured against the sample before
                            // it, so that same difference is subtracted; the range's first sample
                            // had no predecessor and added none.
                            var previous = start - 1;
                            start++;

                            if (FloatComparer.A(oldLatency))
                                GoodSampleCount--;
                            else if (!FloatComparer.C(oldLatency) && !float.IsNaN(oldLatency))
                            {
                                latencySum -= oldLatency;
                                LatencySampleCount--;
                                if (previous >= range.Item2)
                                {
                                    var previousValue = readSample(previous).Item1;
                                    if (!FloatComparer.C(previousValue) && !float.IsNaN(previousValue))
                                    {
                                        var oldJitter = Math.Abs(oldLatency - previousValue);
                                        jitterSum -= oldJitter;
                                        JitterSampleCount--;
                                    }
                                }
                            }
                        }

                        // The current sample's latency and jitter go out with a score built from
                        // the window averages.
                        if (LatencySampleCount + GoodSampleCount > MinimumSampleCount)
                            RecordWindow(windowStart, time, latency, jitter, duration, ComputeQualityScore());
                        else
                            RecordGap(lastEnd);
                    }
                    // Updated after the window check, so a gap recorded above starts where the
                    // previous sample ended.
                    previousLatency = latency;
                    lastEnd = time + duration;
                }
                RecordGap(lastEnd);
            }
        }

        /// <summary>
        /// Loss is the percentage of counted samples that are A-flagged: 1 such sample with 4
        /// latency readings gives 1/5 × 100 = 20. Zero counts yield 0, so the jitter passed on is
        /// never NaN.
        /// </summary>
        protected float ComputeQualityScore()
        {
            var latency = LatencySampleCount > 0 ? latencySum / LatencySampleCount : 0;
            var jitter = JitterSampleCount > 0 ? jitterSum / JitterSampleCount : 0;
            var total = GoodSampleCount + LatencySampleCount;
            var loss = total > 0 ? (float)GoodSampleCount / (float)total * 100f : 0f;

            return QualityDefinition.ComputeScore(latency, jitter, loss);
        }
    }
}
