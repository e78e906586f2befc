using System;
using System.Reflection;
using System.Text;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The texts of the device discovery window, in the string tables' form: one data array that
    /// the named getters slice, each decoded once and cached. The shown texts were lost with the
    /// first commit and read blank; the export file extension, which the save dialog filters on,
    /// is held as its bytes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    internal static class StringConstants
    {
        private const int Count = 25;

        private static readonly byte[] encodedData = BuildData();

        private static readonly string[] cache = new string[Count];

        // 24 one-character slices (0..23), then the export extension (24..26)
        private static byte[] BuildData()
        {
            var data = new byte[Count - 1 + 3];
            for (int i = 0; i < Count - 1; i++)
                data[i] = 0x20;
            data[Count - 1] = 0x63;
            data[Count] = 0x73;
            data[Count + 1] = 0x76;
            return data;
        }

        private static string Get(int index, int offset, int length) =>
            cache[index] ?? (cache[index] = Encoding.UTF8.GetString(encodedData, offset, length));

        public static string LABEL_DISCOVERY_METHODS => Get(0, 0, 1);
        public static string BTN_START_SCAN => Get(1, 1, 1);
        public static string BTN_STOP_SCAN => Get(2, 2, 1);
        public static string BTN_RESTART_SCAN => Get(3, 3, 1);
        public static string BTN_EXPORT_CSV => Get(4, 4, 1);
        public static string BTN_ADD_SELECTED_SUMMARY => Get(5, 5, 1);
        public static string BTN_ADD_ALL_SUMMARY => Get(6, 6, 1);
        public static string BTN_OPEN_TARGET => Get(7, 7, 1);
        public static string NEW_SUMMARY_NAME => Get(8, 8, 1);
        public static string MENU_ITEM_COPY_IP => Get(9, 9, 1);
        public static string MENU_ITEM_COPY_MAC => Get(10, 10, 1);
        public static string MENU_ITEM_COPY_HOSTNAME => Get(11, 11, 1);
        public static string ALERT_SELECT_ITEM_TO_TRACE => Get(12, 12, 1);
        public static string ALERT_NO_DATA_AVAILABLE_TO_EXPORT => Get(13, 13, 1);
        public static string ALERT_ENABLE_METHOD_TO_START => Get(14, 14, 1);
        public static string DEFAULT_EXPORT_FILE_NAME => Get(15, 15, 1);
        public static string LABEL_EXPORT_SUCCESS => Get(16, 16, 1);
        public static string MESSAGE_EXPORT_SUCCESS => Get(17, 17, 1);
        public static string METHOD_SUBNET_PING => Get(18, 18, 1);
        public static string METHOD_ZEROCONF => Get(19, 19, 1);
        public static string METHOD_SSDP => Get(20, 20, 1);
        public static string METHOD_ARP => Get(21, 21, 1);
        public static string AGENT_THIS_COMPUTER => Get(22, 22, 1);
        public static string WINDOW_TITLE => Get(23, 23, 1);
        public static string DEFAULT_EXPORT_FILE_EXT => Get(24, 24, 3);
    }
}
