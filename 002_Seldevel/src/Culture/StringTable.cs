using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Culture
{
    // Text read through getters; each decodes its slice of the data (slices end to end) once and caches it. The text is lost: the data is spaces, so every getter reads blank.
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        internal static byte[] encodedData;

        internal static string[] StringCache;

        static StringTable()
        {
            encodedData = new byte[8];
            Array.Fill(encodedData, (byte)0x20);
            StringCache = new string[1];
        }

        static string DecodeAndCache(int index, int offset, int length)
        {
            var value = Encoding.UTF8.GetString(StringTable.encodedData, offset, length);
            StringTable.StringCache[index] = value;
            return value;
        }

        public static string GS() => StringTable.StringCache[0] ?? DecodeAndCache(0, 0, 8);
    }
}
