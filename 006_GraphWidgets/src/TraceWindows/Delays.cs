using System;
using System.Threading.Tasks;

namespace TraceWindows
{
    /// <summary>Waits between retries (the helper service's start).</summary>
    public static class Delays
    {
        public static Task Wait(TimeSpan delay) => Task.Delay(delay < TimeSpan.Zero ? TimeSpan.Zero : delay);
    }
}
