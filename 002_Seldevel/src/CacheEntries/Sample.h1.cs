using System;

namespace CacheEntries
{
    public partial class Sample
    {
        /// <summary>Sets the sample's time from UTC ticks (ScanSession stamps recorded items this way).</summary>
        public void SetTime(long utcTicks)
        {
            Time = new DateTime(utcTicks, DateTimeKind.Utc);
        }
    }
}
