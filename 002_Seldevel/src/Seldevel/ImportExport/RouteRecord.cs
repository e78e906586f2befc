namespace Seldevel.ImportExport
{
    /// <summary>
    /// One route of a trace file: the range of sample positions it covers (start inclusive, end
    /// exclusive) and, per hop, the index of its host record.
    /// </summary>
    public class RouteRecord
    {
        private int hopCount;
        private int startIndex;
        private int endIndex;
        private int[] hops = new int[0];

        public void SetHopCount(int value) { hopCount = value; }
        public void SetStartIndex(int value) { startIndex = value; }
        public void SetEndIndex(int value) { endIndex = value; }
        public void SetHops(int[] value) { hops = value ?? new int[0]; }

        public int HopCount() { return hopCount; }
        public int StartIndex() { return startIndex; }
        public int EndIndex() { return endIndex; }
        public int[] Hops() { return hops; }

        // The reader's names.
        public void A(int value) { SetHopCount(value); }
        public int A() { return hopCount; }
        public void a(int value) { SetStartIndex(value); }
        public int a() { return startIndex; }
        public void B(int value) { SetEndIndex(value); }
        public int B() { return endIndex; }
        public void A(int[] value) { SetHops(value); }
        public int[] b() { return hops; }
    }
}
