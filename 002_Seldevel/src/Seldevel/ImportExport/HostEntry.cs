using System.Collections.Generic;

namespace Seldevel.ImportExport
{
    /// <summary>
    /// The per-host record of a trace file: a key, the address and name of one host of a route
    /// (one record per host and occurrence within a route), and its latencies at consecutive
    /// sample positions from its start index on, as whole milliseconds and ten-thousandths.
    /// Not Collector.HostEntry (a host of a trace) or CacheEntries.HostEntry.
    /// </summary>
    public class HostEntry
    {
        private int index;
        private int hostId;
        private string key = string.Empty;
        private string address = string.Empty;
        private string name = string.Empty;
        private int measurementCount;
        private int startIndex;
        private List<short> wholeValues = new List<short>();
        private List<short> fractionValues = new List<short>();

        public void SetHostId(int value) { hostId = value; }
        public void SetKey(string value) { key = value ?? string.Empty; }
        public void SetAddress(string value) { address = value ?? string.Empty; }
        public void SetName(string value) { name = value ?? string.Empty; }
        public void SetMeasurementCount(int value) { measurementCount = value; }
        public void SetStartIndex(int value) { startIndex = value; }
        public void SetWholeValues(List<short> value) { wholeValues = value ?? new List<short>(); }
        public void SetFractionValues(List<short> value) { fractionValues = value ?? new List<short>(); }

        public int HostId() { return hostId; }
        public string Key() { return key; }
        public string Address() { return address; }
        public string Name() { return name; }
        public int MeasurementCount() { return measurementCount; }
        /// <summary>The sample positions before the host's first value (its start index).</summary>
        public int DropCount() { return startIndex; }
        public List<short> WholeValues() { return wholeValues; }
        public List<short> FractionValues() { return fractionValues; }

        /// <summary>Pads the values with the gap value until they reach up to the position.</summary>
        public void AppendGap(int position, short gap)
        {
            while (startIndex + wholeValues.Count < position)
            {
                wholeValues.Add(gap);
                measurementCount++;
            }
        }

        // The reader's names.
        public void A(int value) { index = value; }
        /// <summary>The index of the record in the file.</summary>
        public int b() { return index; }
        public void A(string value) { SetKey(value); }
        public void a(string value) { SetAddress(value); }
        public void B(string value) { SetName(value); }
        public string A() { return address; }
        public string a() { return name; }
        public void a(int value) { SetMeasurementCount(value); }
        public void B(int value) { SetStartIndex(value); }
        public int C() { return measurementCount; }
        public int c() { return startIndex; }
        public void A(List<short> value) { SetWholeValues(value); }
        public void a(List<short> value) { SetFractionValues(value); }
        public List<short> D() { return wholeValues; }
        public List<short> d() { return fractionValues; }
    }
}
