/*
 * Keeps SampleRecord entries ordered by time; adding a duplicate time throws.
 */
using System;
using System.Collections.Generic;

namespace DataCollection
{
    class SampleRecordList : SortedList<DateTime, SampleRecord>
    {
    }
}
