using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CacheEntries
{
    /// <summary>
    /// The other names callers (and 005's storage, which calls the profiler its ConnectionContext)
    /// use for the Profiler's lock and data.
    /// </summary>
    public partial class Profiler
    {
        public Task<IDisposable> A(string name, params object[] args)
        {
            return EnterAsync(name, args);
        }

        public Task<IDisposable> LockAsync(string name, params object[] args)
        {
            return EnterAsync(name, args);
        }

        public Task<IDisposable> BeginScopeAsync(string name, params object[] args)
        {
            return EnterAsync(name, args);
        }

        public DateTime b()
        {
            return StartTime();
        }

        public DateTime C()
        {
            return EndTime();
        }

        public ItemRegistry c()
        {
            return Options;
        }

        public ProbeRegistry d()
        {
            return Registry;
        }

        public SampleSeries D()
        {
            return Timestamps;
        }

        public SampleSeries GetSamples()
        {
            return Timestamps;
        }

        public SampleSeries GetCache()
        {
            return Timestamps;
        }

        public SampleSeries Store()
        {
            return Timestamps;
        }

        public SampleSeries SampleSets()
        {
            return Timestamps;
        }

        public ItemRegistry Routes()
        {
            return Options;
        }

        public ItemRegistry GetItemCache()
        {
            return Options;
        }

        public ItemRegistry GetItems()
        {
            return Options;
        }

        public ProbeRegistry GetHistory()
        {
            return Registry;
        }

        /// <summary>Checks that the samples are in time order, each under its own time, each with a route.</summary>
        public void Validate()
        {
            SampleSeries samples = Timestamps;
            DateTime previous = DateTime.MinValue;
            for (int i = 0; i < samples.Count; i++)
            {
                DateTime key = samples.Keys[i];
                Sample sample = samples.Values[i];
                if (i > 0 && key <= previous)
                {
                    throw new InvalidOperationException(nameof(Timestamps));
                }
                if (sample == null || sample.Time != key || sample.Reference == null)
                {
                    throw new InvalidOperationException(nameof(Sample));
                }
                previous = key;
            }
        }
    }

    /// <summary>Method forms of the Profiler's data properties.</summary>
    public static class ProfilerNames
    {
        public static ItemRegistry Options(this Profiler profiler)
        {
            return profiler.Options;
        }

        public static SampleSeries Timestamps(this Profiler profiler)
        {
            return profiler.Timestamps;
        }

        public static ProbeRegistry Registry(this Profiler profiler)
        {
            return profiler.Registry;
        }
    }
}
