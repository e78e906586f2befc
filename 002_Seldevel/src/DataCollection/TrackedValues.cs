using System;
using System.Collections.Generic;
using CacheEntries;
using Seldevel.Model;

namespace DataCollection
{
    /// <summary>
    /// The quality-score window of one host: the host's latencies of the last
    /// <see cref="IQualityDefPS.SampleSizeMsec"/> of samples, taken in as samples are added, scored
    /// by a quality definition (latency, jitter and loss) and placed in a quality category. A gap in
    /// the data longer than the definition's dropout size (or a sample after a pause) empties the
    /// window, and the samples of the following <see cref="IQualityDefPS.IgnoreTimeAfterNoDataMsec"/>
    /// are left out. <typeparamref name="T"/> is the kind of link to the collector it holds.
    /// </summary>
    public class TrackedValues<T>
    {
        /// <summary>Fewer samples than this in the window give no quality.</summary>
        private const int MinimumSampleCount = 4;

        private readonly struct Entry
        {
            public Entry(DateTime time, float latency, TimeSpan duration)
            {
                Time = time;
                Latency = latency;
                Duration = duration;
            }

            public readonly DateTime Time;
            public readonly float Latency;
            public readonly TimeSpan Duration;
        }

        private readonly object sync = new object();
        private readonly List<Entry> window = new List<Entry>();
        private IQualityDefPS definition;
        private DateTime lastTime = DateTime.MinValue;
        private DateTime lastEnd = DateTime.MinValue;
        private DateTime ignoreUntil = DateTime.MinValue;
        private float currentScore = float.NaN;
        private QualityCategoryPS currentQuality = QualityCategoryPS.None;

        /// <summary>The link to the collector whose samples are added (kept while the window is in use).</summary>
        public T CollectorLink { get; set; }

        /// <summary>The time of the oldest sample in the window; <see cref="DateTime.MinValue"/> when it is empty.</summary>
        public DateTime CurrentWindowStart
        {
            get
            {
                lock (sync)
                    return window.Count > 0 ? window[0].Time : DateTime.MinValue;
            }
        }

        /// <summary>The score of the window (100 is perfect); NaN while there is too little data.</summary>
        public float CurrentScore
        {
            get
            {
                lock (sync)
                    return currentScore;
            }
        }

        public IQualityDefPS QualityDefinition
        {
            get
            {
                lock (sync)
                    return definition;
            }
        }

        /// <summary>Scores by another definition from now on; the window starts again.</summary>
        public void SetQualityDefPS(IQualityDefPS qualityDefinition)
        {
            lock (sync)
            {
                definition = qualityDefinition;
                Reset();
            }
        }

        /// <summary>Forgets the window: the next samples added start it again.</summary>
        public void Invalidate()
        {
            lock (sync)
                Reset();
        }

        /// <summary>
        /// Takes in the host's values of the samples after the last one taken, up to and including
        /// <paramref name="until"/>, drops those older than the window, and scores the window.
        /// </summary>
        public void Add(DateTime until, SampleSeries samples, Collector.HostEntry host)
        {
            if (samples == null || host == null)
                return;

            lock (sync)
            {
                if (definition == null)
                    return;

                var sampleSize = TimeSpan.FromMilliseconds(definition.SampleSizeMsec);
                var dropout = TimeSpan.FromMilliseconds(definition.DropoutSizeMsec);
                var ignoreAfterNoData = TimeSpan.FromMilliseconds(definition.IgnoreTimeAfterNoDataMsec);

                var from = lastTime != DateTime.MinValue
                    ? lastTime
                    : until - sampleSize - dropout - ignoreAfterNoData;

                int found = samples.FindIndex(from);
                int index = found >= 0 ? (lastTime != DateTime.MinValue ? found + 1 : found) : ~found;
                for (; index < samples.Count; index++)
                {
                    var sample = samples.Values[index];
                    if (sample == null)
                        continue;
                    var time = sample.Time;
                    if (time > until)
                        break;

                    float latency = sample.GetValue(host);
                    lastTime = time;

                    if (latency == FloatComparer.LQ)
                    {
                        // The trace was not running before this sample: the data starts again.
                        StartAfterNoData(time, ignoreAfterNoData);
                        lastEnd = time + sample.Duration;
                        continue;
                    }
                    if (FloatComparer.c(latency))
                        continue; // the host took no part in this sample

                    if (lastEnd != DateTime.MinValue && dropout > TimeSpan.Zero && time - lastEnd > dropout)
                        StartAfterNoData(time, ignoreAfterNoData);
                    lastEnd = time + sample.Duration;

                    if (time < ignoreUntil)
                        continue;

                    window.Add(new Entry(time, latency, sample.Duration));
                }

                var windowStart = until - sampleSize;
                int old = 0;
                while (old < window.Count && window[old].Time < windowStart)
                    old++;
                if (old > 0)
                    window.RemoveRange(0, old);

                Score();
            }
        }

        /// <summary>The quality category of the window; <see cref="QualityCategoryPS.None"/> while there is too little data.</summary>
        public QualityCategoryPS GetCurrentQuality()
        {
            lock (sync)
                return currentQuality;
        }

        private void StartAfterNoData(DateTime time, TimeSpan ignoreAfterNoData)
        {
            window.Clear();
            ignoreUntil = time + ignoreAfterNoData;
        }

        private void Reset()
        {
            window.Clear();
            lastTime = DateTime.MinValue;
            lastEnd = DateTime.MinValue;
            ignoreUntil = DateTime.MinValue;
            currentScore = float.NaN;
            currentQuality = QualityCategoryPS.None;
        }

        private void Score()
        {
            if (window.Count < MinimumSampleCount)
            {
                currentScore = float.NaN;
                currentQuality = QualityCategoryPS.None;
                return;
            }

            int lost = 0;
            int answered = 0;
            int jitterCount = 0;
            float latencySum = 0;
            float jitterSum = 0;
            float previous = float.NaN;
            foreach (var entry in window)
            {
                var latency = entry.Latency;
                if (FloatComparer.A(latency))
                {
                    lost++;
                    previous = float.NaN;
                    continue;
                }
                latencySum += latency;
                answered++;
                if (!float.IsNaN(previous))
                {
                    jitterSum += Math.Abs(latency - previous);
                    jitterCount++;
                }
                previous = latency;
            }

            var total = lost + answered;
            var averageLatency = answered > 0 ? latencySum / answered : 0f;
            var averageJitter = jitterCount > 0 ? jitterSum / jitterCount : float.NaN;
            var loss = total > 0 ? lost * 100f / total : 0f;

            currentScore = definition.ComputeScore(averageLatency, averageJitter, loss);
            if (currentScore < definition.BadScore)
                currentQuality = QualityCategoryPS.Poor;
            else if (currentScore < definition.WarningScore)
                currentQuality = QualityCategoryPS.Fair;
            else
                currentQuality = QualityCategoryPS.Good;
        }
    }
}
