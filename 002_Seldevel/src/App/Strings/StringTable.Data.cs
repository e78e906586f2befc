using System;

namespace App.Strings
{
    internal partial class StringTable
    {
        // The table's text is lost: its data is spaces, so every getter reads blank.
        static StringTable()
        {
            encodedData = new byte[6776];
            Array.Fill(encodedData, (byte)0x20);
            StringCache = new string[2002];
        }

        public static string GetErrorFormatWithSource() => StringTable.StringCache[2000] ?? DecodeAndCache(2000, 6648, 64);
        public static string GetErrorFormat() => StringTable.StringCache[2001] ?? DecodeAndCache(2001, 6712, 64);
    }
}
