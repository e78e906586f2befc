/*
 * Holds one sampled interval: start time, duration, latency, jitter and a dropout flag.
 */
using System;

namespace DataCollection
{
    public class SampleRecord
    {
        public DateTime Time;
        public TimeSpan Duration;
        public float Latency;
        public float Jitter;
        public bool IsDropout;
    }
}
