using System;
using CacheEntries;

namespace Collector
{
    // What the alert conditions ask of the collector they watch.
    public partial class CollectorService
    {
        /// <summary>
        /// Drops the samples held in memory up to and including <paramref name="time"/> (the caller
        /// holds the profile's lock). Stored sample sets are not touched.
        /// </summary>
        public void DeleteSamplesThru(DateTime time)
        {
            SampleSeries samples = Profile().Store();
            int index = samples.FindIndex(time);
            int count = index >= 0 ? index + 1 : ~index;
            if (count > 0)
            {
                samples.RemoveRange(0, count);
            }
        }
    }
}
