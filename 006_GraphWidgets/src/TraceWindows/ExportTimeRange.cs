using System;

namespace TraceWindows
{
    /// <summary>The period a text export covers, in ticks (UTC), as the export dialog edits it.</summary>
    public class ExportTimeRange
    {
        private long start;
        private long end;

        public long GetStart() => start;

        public void SetStart(long ticks) => start = ticks;

        public long GetEnd() => end;

        public void SetEnd(long ticks) => end = ticks;

        public DateTime StartTime => new DateTime(start, DateTimeKind.Utc);

        public DateTime EndTime => new DateTime(end, DateTimeKind.Utc);

        /// <summary>True if the range holds time (its end after its start).</summary>
        public bool IsValid() => end > start;
    }
}
