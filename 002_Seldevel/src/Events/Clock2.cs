using Utils;

namespace Events
{
    /// <summary>
    /// The clock in ticks that schedules and throttles use (trace reports, progress updates):
    /// <see cref="Clock.UtcNow"/> in ticks, so a test that sets the clock moves it too.
    /// </summary>
    public static class Clock2
    {
        public static long A()
        {
            return Clock.UtcNow.Ticks;
        }
    }
}
