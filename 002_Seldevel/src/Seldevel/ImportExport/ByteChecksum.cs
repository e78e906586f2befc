namespace Seldevel.ImportExport
{
    /// <summary>
    /// The CRC-32 (IEEE 802.3, reflected, polynomial 0xEDB88320) a trace file carries: the writer
    /// stores it, the reader compares it with the one it computes.
    /// </summary>
    public static class ByteChecksum
    {
        private static readonly uint[] table = BuildTable();

        private static uint[] BuildTable()
        {
            var result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
                result[i] = crc;
            }
            return result;
        }

        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            if (data != null)
            {
                foreach (byte b in data)
                {
                    crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
                }
            }
            return ~crc;
        }

        /// <summary>The reader's name for Compute.</summary>
        public static uint a(byte[] data)
        {
            return Compute(data);
        }
    }
}
