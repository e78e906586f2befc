using System;

namespace Seldevel.Common
{
    /// <summary>A span of time from Start to End.</summary>
    public class DateTimeRange : IDateTimeRange
    {
        public DateTimeRange()
        {
        }

        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public TimeSpan Duration
        {
            get { return End - Start; }
        }

        public bool Contains(DateTime time)
        {
            return time >= Start && time <= End;
        }
    }
}
