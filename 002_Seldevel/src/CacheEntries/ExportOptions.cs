using System;

namespace CacheEntries
{
    /// <summary>The time range of samples to export or load (ticks; 0 for an open end).</summary>
    public class ExportOptions
    {
        private long startTicks;
        private long endTicks;

        public long StartTicks
        {
            get { return startTicks; }
        }

        public long EndTicks
        {
            get { return endTicks; }
        }

        /// <summary>No range given: everything.</summary>
        public bool IsEmpty
        {
            get { return startTicks == 0 && endTicks == 0; }
        }

        public long A() { return startTicks; }
        public long a() { return endTicks; }
        public void SetStartTicks(long ticks) { startTicks = ticks; }
        public void SetEndTicks(long ticks) { endTicks = ticks; }
        public void SetStart(long ticks) { startTicks = ticks; }
        public void SetEnd(long ticks) { endTicks = ticks; }

        public DateTime Start
        {
            get { return startTicks == 0 ? DateTime.MinValue : new DateTime(startTicks, DateTimeKind.Utc); }
        }

        public DateTime End
        {
            get { return endTicks == 0 ? DateTime.MaxValue : new DateTime(endTicks, DateTimeKind.Utc); }
        }

        /// <summary>The time falls within the range.</summary>
        public bool Includes(DateTime time)
        {
            return (startTicks == 0 || time.Ticks >= startTicks) && (endTicks == 0 || time.Ticks <= endTicks);
        }
    }
}
