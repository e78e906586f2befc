using System;
using System.Diagnostics;

namespace D
{
    /// <summary>A monotonic clock in <see cref="TimeSpan"/> ticks, for measuring short spans between UI events.</summary>
    public static class TickClock
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>The current reading, in ticks of 100 ns.</summary>
        public static long A() => clock.Elapsed.Ticks;
    }
}
