using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Text
{
    // Text read through getters; each decodes its slice of the data (slices end to end) once and caches it. The text is lost: the data is spaces, so every getter reads blank.
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        internal static byte[] encodedData;

        internal static string[] StringCache;

        static StringTable()
        {
            encodedData = new byte[248];
            Array.Fill(encodedData, (byte)0x20);
            StringCache = new string[126];
        }

        static string DecodeAndCache(int index, int offset, int length)
        {
            var value = Encoding.UTF8.GetString(StringTable.encodedData, offset, length);
            StringTable.StringCache[index] = value;
            return value;
        }

        public static string GetString0() => StringTable.StringCache[0] ?? DecodeAndCache(0, 0, 8);
        public static string GetString5() => StringTable.StringCache[5] ?? DecodeAndCache(5, 8, 8);
        public static string GetString28() => StringTable.StringCache[28] ?? DecodeAndCache(28, 16, 8);
        public static string GetString29() => StringTable.StringCache[29] ?? DecodeAndCache(29, 24, 8);
        public static string GetString32() => StringTable.StringCache[32] ?? DecodeAndCache(32, 32, 8);
        public static string GetString33() => StringTable.StringCache[33] ?? DecodeAndCache(33, 40, 8);
        public static string GetString34() => StringTable.StringCache[34] ?? DecodeAndCache(34, 48, 8);
        public static string GetString35() => StringTable.StringCache[35] ?? DecodeAndCache(35, 56, 8);
        public static string GetString36() => StringTable.StringCache[36] ?? DecodeAndCache(36, 64, 8);
        public static string GetString37() => StringTable.StringCache[37] ?? DecodeAndCache(37, 72, 8);
        public static string GetString38() => StringTable.StringCache[38] ?? DecodeAndCache(38, 80, 8);
        public static string GetString39() => StringTable.StringCache[39] ?? DecodeAndCache(39, 88, 8);
        public static string GetString40() => StringTable.StringCache[40] ?? DecodeAndCache(40, 96, 8);
        public static string GetString41() => StringTable.StringCache[41] ?? DecodeAndCache(41, 104, 8);
        public static string GetString42() => StringTable.StringCache[42] ?? DecodeAndCache(42, 112, 8);
        public static string GetString43() => StringTable.StringCache[43] ?? DecodeAndCache(43, 120, 8);
        public static string GetString45() => StringTable.StringCache[45] ?? DecodeAndCache(45, 128, 8);
        public static string GetString87() => StringTable.StringCache[87] ?? DecodeAndCache(87, 136, 8);
        public static string GetString92() => StringTable.StringCache[92] ?? DecodeAndCache(92, 144, 8);
        public static string GetString101() => StringTable.StringCache[101] ?? DecodeAndCache(101, 152, 8);
        public static string GetString114() => StringTable.StringCache[114] ?? DecodeAndCache(114, 160, 8);
        public static string GetString116() => StringTable.StringCache[116] ?? DecodeAndCache(116, 168, 8);
        public static string GetString117() => StringTable.StringCache[117] ?? DecodeAndCache(117, 176, 8);
        public static string GetString118() => StringTable.StringCache[118] ?? DecodeAndCache(118, 184, 8);
        public static string GetString119() => StringTable.StringCache[119] ?? DecodeAndCache(119, 192, 8);
        public static string GetString120() => StringTable.StringCache[120] ?? DecodeAndCache(120, 200, 8);
        public static string GetString121() => StringTable.StringCache[121] ?? DecodeAndCache(121, 208, 8);
        public static string GetString122() => StringTable.StringCache[122] ?? DecodeAndCache(122, 216, 8);
        public static string GetString123() => StringTable.StringCache[123] ?? DecodeAndCache(123, 224, 8);
        public static string GetString124() => StringTable.StringCache[124] ?? DecodeAndCache(124, 232, 8);
        public static string GetString125() => StringTable.StringCache[125] ?? DecodeAndCache(125, 240, 8);
    }
}
