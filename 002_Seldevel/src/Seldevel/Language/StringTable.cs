using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seldevel.Language
{
    // Text read through getters; each decodes its slice of the data (slices end to end) once and caches it. The text is lost: the data is spaces, so every getter reads blank.
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        internal static byte[] encodedData;

        internal static string[] StringCache;

        static StringTable()
        {
            encodedData = new byte[32];
            Array.Fill(encodedData, (byte)0x20);
            StringCache = new string[4];
        }

        static string DecodeAndCache(int index, int offset, int length)
        {
            var value = Encoding.UTF8.GetString(StringTable.encodedData, offset, length);
            StringTable.StringCache[index] = value;
            return value;
        }

        public static string QualityCondition => StringTable.StringCache[0] ?? DecodeAndCache(0, 0, 8);
        public static string RouteChangedCondition => StringTable.StringCache[1] ?? DecodeAndCache(1, 8, 8);
        public static string RouteHasIp => StringTable.StringCache[2] ?? DecodeAndCache(2, 16, 8);
        public static string Timer => StringTable.StringCache[3] ?? DecodeAndCache(3, 24, 8);
    }
}
