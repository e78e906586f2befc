/*
 * Holds a start and an end DateTime with plain get and set access; nothing checks that Start
 * precedes End.
 */
using System;

namespace Events
{
    public class DateRange
    {
        private DateTime start;
        private DateTime end;
        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }
        public DateTime End
        {
            get { return end; }
            set { end = value; }
        }
    }
}
