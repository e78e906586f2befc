// The letter getters that App.Core's files call on their Messages table, in the form of App.Strings.StringTable.
// Lost text reads blank; the slices that a result rests on (separators, the mask keyword and default, a format) are authored.
using System.Runtime.InteropServices;
using System.Text;
namespace App.Core
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class Messages
    {
        internal static byte[] encodedData;

        internal static string[] StringCache;

        static Messages()
        {
            StringCache = new string[15];
            encodedData = new byte[] {
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x20, 0x2A, 0x2F, 0x2A, 0x33, 0x32, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x46, 0x7B,
                0x30, 0x7D, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
            };
        }

        static string DecodeAndCache(int index, int offset, int length)
        {
            var value = Encoding.UTF8.GetString(Messages.encodedData, offset, length);
            Messages.StringCache[index] = value;
            return value;
        }

        public static string C() => Messages.StringCache[0] ?? DecodeAndCache(0, 0, 1);

        public static string f() => Messages.StringCache[1] ?? DecodeAndCache(1, 1, 0);

        public static string K() => Messages.StringCache[2] ?? DecodeAndCache(2, 1, 8);

        public static string k() => Messages.StringCache[3] ?? DecodeAndCache(3, 9, 8);

        public static string L() => Messages.StringCache[4] ?? DecodeAndCache(4, 17, 1);

        public static string l() => Messages.StringCache[5] ?? DecodeAndCache(5, 18, 1);

        public static string M() => Messages.StringCache[6] ?? DecodeAndCache(6, 19, 1);

        public static string m() => Messages.StringCache[7] ?? DecodeAndCache(7, 20, 2);

        public static string N() => Messages.StringCache[8] ?? DecodeAndCache(8, 22, 8);

        public static string n() => Messages.StringCache[9] ?? DecodeAndCache(9, 30, 8);

        public static string O() => Messages.StringCache[10] ?? DecodeAndCache(10, 38, 8);

        public static string o() => Messages.StringCache[11] ?? DecodeAndCache(11, 46, 8);

        public static string P() => Messages.StringCache[12] ?? DecodeAndCache(12, 54, 8);

        public static string p() => Messages.StringCache[13] ?? DecodeAndCache(13, 62, 4);

        public static string Z() => Messages.StringCache[14] ?? DecodeAndCache(14, 66, 8);
    }
}
