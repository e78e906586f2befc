/*
 * Serves fixed pieces of text by number. Each piece is kept as a UTF-8 slice of one shared byte
 * block and is turned into a string only the first time its getter runs. Every GetStringNNN getter
 * reads its own slot in CachedStrings. When that slot is still null, the getter calls DecodeString
 * with the slot number and a hard-coded byte offset and length; DecodeString decodes the slice,
 * stores the string in the slot and returns it. Later calls return the stored string without
 * touching the bytes. Both static arrays must be assigned before the first getter runs, and the
 * slices sit end to end, each starting where the one before it stops.
 */
namespace App.StringTables {
  using System.Runtime.InteropServices;
  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal partial class StringCache {
    /// <summary>
    /// The shared UTF-8 block that every slice is cut from; the getters only read it. The highest
    /// slice ends at byte 6024 (offset 6014 plus length 10), so the block needs at least 6024
    /// bytes, or Encoding.GetString throws ArgumentOutOfRangeException for slices that run past its
    /// end. If it is null when an empty slot is first read, GetString throws ArgumentNullException.
    /// </summary>
    internal static byte[] EncodedData;
    /// <summary>
    /// One slot per getter, filled lazily; null means the slot has not been decoded yet. Indices
    /// run from 0 to 374, so the array needs at least 375 elements. A shorter array makes the
    /// higher getters throw IndexOutOfRangeException, and a null array makes every getter throw
    /// NullReferenceException. A string written into a slot from elsewhere is returned by the
    /// matching getter instead of the decoded text.
    /// </summary>
    internal static string[] CachedStrings;
    /// <summary>
    /// Decodes one slice and caches it so later reads skip the work. Offset and length count bytes,
    /// not characters: a slice holding multi-byte UTF-8 sequences yields fewer characters than its
    /// length. A slice that cuts a sequence in half gets U+FFFD replacement characters from the
    /// default decoder rather than an exception. The index is used only for the store, so a getter
    /// passing a mismatched index and range would cache its text under another getter's slot.
    /// </summary>
    private static string DecodeString(int index, int offset, int length) {
      // A length of 0 gives an empty string, not null, so an empty entry is cached like any other
      // and decoded only once; GetString033 relies on this.
      string value = System.Text.Encoding.UTF8.GetString(EncodedData, offset, length);
      // Storing before returning is what makes the cache work; without this line every call would
      // decode again. Nothing locks the slot, so two threads that both find it null each decode
      // and store. The later store wins, and callers get strings with equal text that may be
      // different instances.
      CachedStrings[index] = value;
      // Hands back the reference just stored, so in the single-threaded case the first caller and
      // all later callers share one instance.
      return value;
    }
    /// <summary>
    /// The pattern every getter follows, with its own slot and byte range: here bytes 0 to 25, and
    /// the next slice starts at byte 26.
    /// </summary>
    public static string GetString000() {
      string value;
      // The assignment inside the condition reads the slot once and keeps the result in value. The
      // cast to object makes the test a plain reference comparison with null. A slot holding an
      // empty string is non-null and is returned as it is.
      if ((((object) (value = CachedStrings[0])) == null)) {
        // Runs on the first call, or again after a race as noted at DecodeString; this one call
        // both fills the slot and supplies value.
        value = DecodeString(0, 0, 26);
      }
      // The fallback turns a null value into empty text, so a getter never hands null to its
      // caller.
      return value ?? "";
    }
    /// <summary>
    /// Bytes 26 to 75; the offset 26 is 0 + 26, the end of slot 0's slice.
    /// </summary>
    public static string GetString001() {
      string value;
      if ((((object) (value = CachedStrings[1])) == null)) {
        value = DecodeString(1, 26, 50);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 76 to 105; the offset 76 is 26 + 50, where the previous slice stops.
    /// </summary>
    public static string GetString002() {
      string value;
      if ((((object) (value = CachedStrings[2])) == null)) {
        value = DecodeString(2, 76, 30);
      }
      return value ?? "";
    }
    /// <summary>
    /// Four bytes, 106 to 109, so the result has at most four characters.
    /// </summary>
    public static string GetString003() {
      string value;
      if ((((object) (value = CachedStrings[3])) == null)) {
        value = DecodeString(3, 106, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 110 to 116; the next slice opens at byte 117.
    /// </summary>
    public static string GetString004() {
      string value;
      if ((((object) (value = CachedStrings[4])) == null)) {
        value = DecodeString(4, 110, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 117 to 120, ending just before byte 121.
    /// </summary>
    public static string GetString005() {
      string value;
      if ((((object) (value = CachedStrings[5])) == null)) {
        value = DecodeString(5, 117, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// A long slice of 75 bytes, 121 to 195.
    /// </summary>
    public static string GetString006() {
      string value;
      if ((((object) (value = CachedStrings[6])) == null)) {
        value = DecodeString(6, 121, 75);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 196 to 203; the offset 196 is 121 + 75.
    /// </summary>
    public static string GetString007() {
      string value;
      if ((((object) (value = CachedStrings[7])) == null)) {
        value = DecodeString(7, 196, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// A single byte at 204, so the decoded string has exactly one character.
    /// </summary>
    public static string GetString008() {
      string value;
      if ((((object) (value = CachedStrings[8])) == null)) {
        value = DecodeString(8, 204, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 205 to 242, starting right after the one-byte slice.
    /// </summary>
    public static string GetString009() {
      string value;
      if ((((object) (value = CachedStrings[9])) == null)) {
        value = DecodeString(9, 205, 38);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 243 to 266; the next slice starts at 267.
    /// </summary>
    public static string GetString010() {
      string value;
      if ((((object) (value = CachedStrings[10])) == null)) {
        value = DecodeString(10, 243, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 267 to 313; slot 12's slice begins at 314.
    /// </summary>
    public static string GetString011() {
      string value;
      if ((((object) (value = CachedStrings[11])) == null)) {
        value = DecodeString(11, 267, 47);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 314 to 372, ending before 373.
    /// </summary>
    public static string GetString012() {
      string value;
      if ((((object) (value = CachedStrings[12])) == null)) {
        value = DecodeString(12, 314, 59);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 373 to 378, six bytes.
    /// </summary>
    public static string GetString013() {
      string value;
      if ((((object) (value = CachedStrings[13])) == null)) {
        value = DecodeString(13, 373, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 379 to 444, one of the longer slices.
    /// </summary>
    public static string GetString014() {
      string value;
      if ((((object) (value = CachedStrings[14])) == null)) {
        value = DecodeString(14, 379, 66);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 445, decoding to exactly one character.
    /// </summary>
    public static string GetString015() {
      string value;
      if ((((object) (value = CachedStrings[15])) == null)) {
        value = DecodeString(15, 445, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 446 to 456; 446 is 445 + 1.
    /// </summary>
    public static string GetString016() {
      string value;
      if ((((object) (value = CachedStrings[16])) == null)) {
        value = DecodeString(16, 446, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 457 to 460.
    /// </summary>
    public static string GetString017() {
      string value;
      if ((((object) (value = CachedStrings[17])) == null)) {
        value = DecodeString(17, 457, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 461 to 472; the next slice starts at 473.
    /// </summary>
    public static string GetString018() {
      string value;
      if ((((object) (value = CachedStrings[18])) == null)) {
        value = DecodeString(18, 461, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 473 to 485.
    /// </summary>
    public static string GetString019() {
      string value;
      if ((((object) (value = CachedStrings[19])) == null)) {
        value = DecodeString(19, 473, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 486 to 491.
    /// </summary>
    public static string GetString020() {
      string value;
      if ((((object) (value = CachedStrings[20])) == null)) {
        value = DecodeString(20, 486, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 492 to 496, the first of two five-byte slices in a row.
    /// </summary>
    public static string GetString021() {
      string value;
      if ((((object) (value = CachedStrings[21])) == null)) {
        value = DecodeString(21, 492, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 497 to 501, the same length as the slice before.
    /// </summary>
    public static string GetString022() {
      string value;
      if ((((object) (value = CachedStrings[22])) == null)) {
        value = DecodeString(22, 497, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 502 to 516.
    /// </summary>
    public static string GetString023() {
      string value;
      if ((((object) (value = CachedStrings[23])) == null)) {
        value = DecodeString(23, 502, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 517 to 533; 534 begins slot 25.
    /// </summary>
    public static string GetString024() {
      string value;
      if ((((object) (value = CachedStrings[24])) == null)) {
        value = DecodeString(24, 517, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 534 to 538.
    /// </summary>
    public static string GetString025() {
      string value;
      if ((((object) (value = CachedStrings[25])) == null)) {
        value = DecodeString(25, 534, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 539 to 571.
    /// </summary>
    public static string GetString026() {
      string value;
      if ((((object) (value = CachedStrings[26])) == null)) {
        value = DecodeString(26, 539, 33);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 572 to 594.
    /// </summary>
    public static string GetString027() {
      string value;
      if ((((object) (value = CachedStrings[27])) == null)) {
        value = DecodeString(27, 572, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 595 to 597, at most three characters.
    /// </summary>
    public static string GetString028() {
      string value;
      if ((((object) (value = CachedStrings[28])) == null)) {
        value = DecodeString(28, 595, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 598 to 603.
    /// </summary>
    public static string GetString029() {
      string value;
      if ((((object) (value = CachedStrings[29])) == null)) {
        value = DecodeString(29, 598, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 604 to 630.
    /// </summary>
    public static string GetString030() {
      string value;
      if ((((object) (value = CachedStrings[30])) == null)) {
        value = DecodeString(30, 604, 27);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 631 to 637.
    /// </summary>
    public static string GetString031() {
      string value;
      if ((((object) (value = CachedStrings[31])) == null)) {
        value = DecodeString(31, 631, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 638 to 644; byte 645 starts both of the next two slices.
    /// </summary>
    public static string GetString032() {
      string value;
      if ((((object) (value = CachedStrings[32])) == null)) {
        value = DecodeString(32, 638, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// A length of 0 at offset 645: this decodes to an empty string, which is non-null, so it is
    /// cached and returned like any other entry. It takes no bytes, so GetString034 also starts at
    /// 645.
    /// </summary>
    public static string GetString033() {
      string value;
      if ((((object) (value = CachedStrings[33])) == null)) {
        value = DecodeString(33, 645, 0);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 645 to 663; it shares its start byte with the empty slice before it.
    /// </summary>
    public static string GetString034() {
      string value;
      if ((((object) (value = CachedStrings[34])) == null)) {
        value = DecodeString(34, 645, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 664 to 679.
    /// </summary>
    public static string GetString035() {
      string value;
      if ((((object) (value = CachedStrings[35])) == null)) {
        value = DecodeString(35, 664, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 680 to 712.
    /// </summary>
    public static string GetString036() {
      string value;
      if ((((object) (value = CachedStrings[36])) == null)) {
        value = DecodeString(36, 680, 33);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 713 to 718.
    /// </summary>
    public static string GetString037() {
      string value;
      if ((((object) (value = CachedStrings[37])) == null)) {
        value = DecodeString(37, 713, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 719 to 723.
    /// </summary>
    public static string GetString038() {
      string value;
      if ((((object) (value = CachedStrings[38])) == null)) {
        value = DecodeString(38, 719, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 724 to 727, the first of three four-byte slices in a row.
    /// </summary>
    public static string GetString039() {
      string value;
      if ((((object) (value = CachedStrings[39])) == null)) {
        value = DecodeString(39, 724, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 728 to 731.
    /// </summary>
    public static string GetString040() {
      string value;
      if ((((object) (value = CachedStrings[40])) == null)) {
        value = DecodeString(40, 728, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 732 to 735; it ends the run of four-byte slices.
    /// </summary>
    public static string GetString041() {
      string value;
      if ((((object) (value = CachedStrings[41])) == null)) {
        value = DecodeString(41, 732, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 736 to 744.
    /// </summary>
    public static string GetString042() {
      string value;
      if ((((object) (value = CachedStrings[42])) == null)) {
        value = DecodeString(42, 736, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 745 to 747.
    /// </summary>
    public static string GetString043() {
      string value;
      if ((((object) (value = CachedStrings[43])) == null)) {
        value = DecodeString(43, 745, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 748 to 754.
    /// </summary>
    public static string GetString044() {
      string value;
      if ((((object) (value = CachedStrings[44])) == null)) {
        value = DecodeString(44, 748, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 755 to 775.
    /// </summary>
    public static string GetString045() {
      string value;
      if ((((object) (value = CachedStrings[45])) == null)) {
        value = DecodeString(45, 755, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 776 to 799.
    /// </summary>
    public static string GetString046() {
      string value;
      if ((((object) (value = CachedStrings[46])) == null)) {
        value = DecodeString(46, 776, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 800 to 836.
    /// </summary>
    public static string GetString047() {
      string value;
      if ((((object) (value = CachedStrings[47])) == null)) {
        value = DecodeString(47, 800, 37);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 837 to 896, a 60-byte slice.
    /// </summary>
    public static string GetString048() {
      string value;
      if ((((object) (value = CachedStrings[48])) == null)) {
        value = DecodeString(48, 837, 60);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 897 to 926.
    /// </summary>
    public static string GetString049() {
      string value;
      if ((((object) (value = CachedStrings[49])) == null)) {
        value = DecodeString(49, 897, 30);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 927 to 976.
    /// </summary>
    public static string GetString050() {
      string value;
      if ((((object) (value = CachedStrings[50])) == null)) {
        value = DecodeString(50, 927, 50);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 977 to 1026, the same 50-byte length as slot 50.
    /// </summary>
    public static string GetString051() {
      string value;
      if ((((object) (value = CachedStrings[51])) == null)) {
        value = DecodeString(51, 977, 50);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1027 to 1059.
    /// </summary>
    public static string GetString052() {
      string value;
      if ((((object) (value = CachedStrings[52])) == null)) {
        value = DecodeString(52, 1027, 33);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1060 to 1096.
    /// </summary>
    public static string GetString053() {
      string value;
      if ((((object) (value = CachedStrings[53])) == null)) {
        value = DecodeString(53, 1060, 37);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1097 to 1114.
    /// </summary>
    public static string GetString054() {
      string value;
      if ((((object) (value = CachedStrings[54])) == null)) {
        value = DecodeString(54, 1097, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 1115, giving one character.
    /// </summary>
    public static string GetString055() {
      string value;
      if ((((object) (value = CachedStrings[55])) == null)) {
        value = DecodeString(55, 1115, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1116 to 1123.
    /// </summary>
    public static string GetString056() {
      string value;
      if ((((object) (value = CachedStrings[56])) == null)) {
        value = DecodeString(56, 1116, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1124 to 1142.
    /// </summary>
    public static string GetString057() {
      string value;
      if ((((object) (value = CachedStrings[57])) == null)) {
        value = DecodeString(57, 1124, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1143 to 1156.
    /// </summary>
    public static string GetString058() {
      string value;
      if ((((object) (value = CachedStrings[58])) == null)) {
        value = DecodeString(58, 1143, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1157 to 1171.
    /// </summary>
    public static string GetString059() {
      string value;
      if ((((object) (value = CachedStrings[59])) == null)) {
        value = DecodeString(59, 1157, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1172 to 1185.
    /// </summary>
    public static string GetString060() {
      string value;
      if ((((object) (value = CachedStrings[60])) == null)) {
        value = DecodeString(60, 1172, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1186 to 1204.
    /// </summary>
    public static string GetString061() {
      string value;
      if ((((object) (value = CachedStrings[61])) == null)) {
        value = DecodeString(61, 1186, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1205 to 1223, the same length as slot 61.
    /// </summary>
    public static string GetString062() {
      string value;
      if ((((object) (value = CachedStrings[62])) == null)) {
        value = DecodeString(62, 1205, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1224 to 1235.
    /// </summary>
    public static string GetString063() {
      string value;
      if ((((object) (value = CachedStrings[63])) == null)) {
        value = DecodeString(63, 1224, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1236 to 1241.
    /// </summary>
    public static string GetString064() {
      string value;
      if ((((object) (value = CachedStrings[64])) == null)) {
        value = DecodeString(64, 1236, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1242 to 1254.
    /// </summary>
    public static string GetString065() {
      string value;
      if ((((object) (value = CachedStrings[65])) == null)) {
        value = DecodeString(65, 1242, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1255 to 1266.
    /// </summary>
    public static string GetString066() {
      string value;
      if ((((object) (value = CachedStrings[66])) == null)) {
        value = DecodeString(66, 1255, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1267 to 1274.
    /// </summary>
    public static string GetString067() {
      string value;
      if ((((object) (value = CachedStrings[67])) == null)) {
        value = DecodeString(67, 1267, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1275 to 1299.
    /// </summary>
    public static string GetString068() {
      string value;
      if ((((object) (value = CachedStrings[68])) == null)) {
        value = DecodeString(68, 1275, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1300 and 1301, the first of three two-byte slices; at most two characters.
    /// </summary>
    public static string GetString069() {
      string value;
      if ((((object) (value = CachedStrings[69])) == null)) {
        value = DecodeString(69, 1300, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1302 and 1303.
    /// </summary>
    public static string GetString070() {
      string value;
      if ((((object) (value = CachedStrings[70])) == null)) {
        value = DecodeString(70, 1302, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1304 and 1305, the last two-byte slice of the run.
    /// </summary>
    public static string GetString071() {
      string value;
      if ((((object) (value = CachedStrings[71])) == null)) {
        value = DecodeString(71, 1304, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1306 to 1327.
    /// </summary>
    public static string GetString072() {
      string value;
      if ((((object) (value = CachedStrings[72])) == null)) {
        value = DecodeString(72, 1306, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1328 to 1349, the same length as slot 72.
    /// </summary>
    public static string GetString073() {
      string value;
      if ((((object) (value = CachedStrings[73])) == null)) {
        value = DecodeString(73, 1328, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1350 to 1363.
    /// </summary>
    public static string GetString074() {
      string value;
      if ((((object) (value = CachedStrings[74])) == null)) {
        value = DecodeString(74, 1350, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1364 to 1373.
    /// </summary>
    public static string GetString075() {
      string value;
      if ((((object) (value = CachedStrings[75])) == null)) {
        value = DecodeString(75, 1364, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1374 to 1408.
    /// </summary>
    public static string GetString076() {
      string value;
      if ((((object) (value = CachedStrings[76])) == null)) {
        value = DecodeString(76, 1374, 35);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1409 to 1432.
    /// </summary>
    public static string GetString077() {
      string value;
      if ((((object) (value = CachedStrings[77])) == null)) {
        value = DecodeString(77, 1409, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1433 to 1445.
    /// </summary>
    public static string GetString078() {
      string value;
      if ((((object) (value = CachedStrings[78])) == null)) {
        value = DecodeString(78, 1433, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1446 to 1459.
    /// </summary>
    public static string GetString079() {
      string value;
      if ((((object) (value = CachedStrings[79])) == null)) {
        value = DecodeString(79, 1446, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1460 to 1467.
    /// </summary>
    public static string GetString080() {
      string value;
      if ((((object) (value = CachedStrings[80])) == null)) {
        value = DecodeString(80, 1460, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1468 to 1478.
    /// </summary>
    public static string GetString081() {
      string value;
      if ((((object) (value = CachedStrings[81])) == null)) {
        value = DecodeString(81, 1468, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1479 to 1492.
    /// </summary>
    public static string GetString082() {
      string value;
      if ((((object) (value = CachedStrings[82])) == null)) {
        value = DecodeString(82, 1479, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1493 to 1504.
    /// </summary>
    public static string GetString083() {
      string value;
      if ((((object) (value = CachedStrings[83])) == null)) {
        value = DecodeString(83, 1493, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1505 to 1517.
    /// </summary>
    public static string GetString084() {
      string value;
      if ((((object) (value = CachedStrings[84])) == null)) {
        value = DecodeString(84, 1505, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 1518.
    /// </summary>
    public static string GetString085() {
      string value;
      if ((((object) (value = CachedStrings[85])) == null)) {
        value = DecodeString(85, 1518, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1519 to 1528.
    /// </summary>
    public static string GetString086() {
      string value;
      if ((((object) (value = CachedStrings[86])) == null)) {
        value = DecodeString(86, 1519, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1529 to 1538.
    /// </summary>
    public static string GetString087() {
      string value;
      if ((((object) (value = CachedStrings[87])) == null)) {
        value = DecodeString(87, 1529, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1539 to 1549.
    /// </summary>
    public static string GetString088() {
      string value;
      if ((((object) (value = CachedStrings[88])) == null)) {
        value = DecodeString(88, 1539, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1550 to 1567.
    /// </summary>
    public static string GetString089() {
      string value;
      if ((((object) (value = CachedStrings[89])) == null)) {
        value = DecodeString(89, 1550, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 1568.
    /// </summary>
    public static string GetString090() {
      string value;
      if ((((object) (value = CachedStrings[90])) == null)) {
        value = DecodeString(90, 1568, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1569 to 1600.
    /// </summary>
    public static string GetString091() {
      string value;
      if ((((object) (value = CachedStrings[91])) == null)) {
        value = DecodeString(91, 1569, 32);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1601 to 1609.
    /// </summary>
    public static string GetString092() {
      string value;
      if ((((object) (value = CachedStrings[92])) == null)) {
        value = DecodeString(92, 1601, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1610 to 1622.
    /// </summary>
    public static string GetString093() {
      string value;
      if ((((object) (value = CachedStrings[93])) == null)) {
        value = DecodeString(93, 1610, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1623 to 1625.
    /// </summary>
    public static string GetString094() {
      string value;
      if ((((object) (value = CachedStrings[94])) == null)) {
        value = DecodeString(94, 1623, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1626 and 1627, at most two characters.
    /// </summary>
    public static string GetString095() {
      string value;
      if ((((object) (value = CachedStrings[95])) == null)) {
        value = DecodeString(95, 1626, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1628 to 1635.
    /// </summary>
    public static string GetString096() {
      string value;
      if ((((object) (value = CachedStrings[96])) == null)) {
        value = DecodeString(96, 1628, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1636 to 1640.
    /// </summary>
    public static string GetString097() {
      string value;
      if ((((object) (value = CachedStrings[97])) == null)) {
        value = DecodeString(97, 1636, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1641 to 1653.
    /// </summary>
    public static string GetString098() {
      string value;
      if ((((object) (value = CachedStrings[98])) == null)) {
        value = DecodeString(98, 1641, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1654 to 1657.
    /// </summary>
    public static string GetString099() {
      string value;
      if ((((object) (value = CachedStrings[99])) == null)) {
        value = DecodeString(99, 1654, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1658 to 1662; from here on the names use the slot number unchanged, 100 upward.
    /// </summary>
    public static string GetString100() {
      string value;
      if ((((object) (value = CachedStrings[100])) == null)) {
        value = DecodeString(100, 1658, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1663 to 1666.
    /// </summary>
    public static string GetString101() {
      string value;
      if ((((object) (value = CachedStrings[101])) == null)) {
        value = DecodeString(101, 1663, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1667 to 1673.
    /// </summary>
    public static string GetString102() {
      string value;
      if ((((object) (value = CachedStrings[102])) == null)) {
        value = DecodeString(102, 1667, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1674 to 1681.
    /// </summary>
    public static string GetString103() {
      string value;
      if ((((object) (value = CachedStrings[103])) == null)) {
        value = DecodeString(103, 1674, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1682 to 1690.
    /// </summary>
    public static string GetString104() {
      string value;
      if ((((object) (value = CachedStrings[104])) == null)) {
        value = DecodeString(104, 1682, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1691 and 1692.
    /// </summary>
    public static string GetString105() {
      string value;
      if ((((object) (value = CachedStrings[105])) == null)) {
        value = DecodeString(105, 1691, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1693 to 1695.
    /// </summary>
    public static string GetString106() {
      string value;
      if ((((object) (value = CachedStrings[106])) == null)) {
        value = DecodeString(106, 1693, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 1696.
    /// </summary>
    public static string GetString107() {
      string value;
      if ((((object) (value = CachedStrings[107])) == null)) {
        value = DecodeString(107, 1696, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1697 to 1703.
    /// </summary>
    public static string GetString108() {
      string value;
      if ((((object) (value = CachedStrings[108])) == null)) {
        value = DecodeString(108, 1697, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1704 to 1720.
    /// </summary>
    public static string GetString109() {
      string value;
      if ((((object) (value = CachedStrings[109])) == null)) {
        value = DecodeString(109, 1704, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1721 to 1740.
    /// </summary>
    public static string GetString110() {
      string value;
      if ((((object) (value = CachedStrings[110])) == null)) {
        value = DecodeString(110, 1721, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1741 to 1754.
    /// </summary>
    public static string GetString111() {
      string value;
      if ((((object) (value = CachedStrings[111])) == null)) {
        value = DecodeString(111, 1741, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1755 to 1768, the same length as slot 111.
    /// </summary>
    public static string GetString112() {
      string value;
      if ((((object) (value = CachedStrings[112])) == null)) {
        value = DecodeString(112, 1755, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1769 to 1781.
    /// </summary>
    public static string GetString113() {
      string value;
      if ((((object) (value = CachedStrings[113])) == null)) {
        value = DecodeString(113, 1769, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1782 to 1788.
    /// </summary>
    public static string GetString114() {
      string value;
      if ((((object) (value = CachedStrings[114])) == null)) {
        value = DecodeString(114, 1782, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1789 to 1817.
    /// </summary>
    public static string GetString115() {
      string value;
      if ((((object) (value = CachedStrings[115])) == null)) {
        value = DecodeString(115, 1789, 29);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1818 to 1822.
    /// </summary>
    public static string GetString116() {
      string value;
      if ((((object) (value = CachedStrings[116])) == null)) {
        value = DecodeString(116, 1818, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1823 to 1829.
    /// </summary>
    public static string GetString117() {
      string value;
      if ((((object) (value = CachedStrings[117])) == null)) {
        value = DecodeString(117, 1823, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1830 to 1839.
    /// </summary>
    public static string GetString118() {
      string value;
      if ((((object) (value = CachedStrings[118])) == null)) {
        value = DecodeString(118, 1830, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1840 to 1842.
    /// </summary>
    public static string GetString119() {
      string value;
      if ((((object) (value = CachedStrings[119])) == null)) {
        value = DecodeString(119, 1840, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1843 to 1849, the first of four seven-byte slices in a row.
    /// </summary>
    public static string GetString120() {
      string value;
      if ((((object) (value = CachedStrings[120])) == null)) {
        value = DecodeString(120, 1843, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1850 to 1856.
    /// </summary>
    public static string GetString121() {
      string value;
      if ((((object) (value = CachedStrings[121])) == null)) {
        value = DecodeString(121, 1850, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1857 to 1863.
    /// </summary>
    public static string GetString122() {
      string value;
      if ((((object) (value = CachedStrings[122])) == null)) {
        value = DecodeString(122, 1857, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1864 to 1870, the last of the seven-byte run.
    /// </summary>
    public static string GetString123() {
      string value;
      if ((((object) (value = CachedStrings[123])) == null)) {
        value = DecodeString(123, 1864, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1871 to 1876.
    /// </summary>
    public static string GetString124() {
      string value;
      if ((((object) (value = CachedStrings[124])) == null)) {
        value = DecodeString(124, 1871, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1877 to 1886.
    /// </summary>
    public static string GetString125() {
      string value;
      if ((((object) (value = CachedStrings[125])) == null)) {
        value = DecodeString(125, 1877, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1887 to 1897.
    /// </summary>
    public static string GetString126() {
      string value;
      if ((((object) (value = CachedStrings[126])) == null)) {
        value = DecodeString(126, 1887, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1898 to 1921.
    /// </summary>
    public static string GetString127() {
      string value;
      if ((((object) (value = CachedStrings[127])) == null)) {
        value = DecodeString(127, 1898, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1922 to 1951.
    /// </summary>
    public static string GetString128() {
      string value;
      if ((((object) (value = CachedStrings[128])) == null)) {
        value = DecodeString(128, 1922, 30);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1952 to 1954.
    /// </summary>
    public static string GetString129() {
      string value;
      if ((((object) (value = CachedStrings[129])) == null)) {
        value = DecodeString(129, 1952, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1955 to 1960.
    /// </summary>
    public static string GetString130() {
      string value;
      if ((((object) (value = CachedStrings[130])) == null)) {
        value = DecodeString(130, 1955, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1961 to 1964.
    /// </summary>
    public static string GetString131() {
      string value;
      if ((((object) (value = CachedStrings[131])) == null)) {
        value = DecodeString(131, 1961, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1965 to 1969.
    /// </summary>
    public static string GetString132() {
      string value;
      if ((((object) (value = CachedStrings[132])) == null)) {
        value = DecodeString(132, 1965, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1970 to 1975.
    /// </summary>
    public static string GetString133() {
      string value;
      if ((((object) (value = CachedStrings[133])) == null)) {
        value = DecodeString(133, 1970, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1976 to 1982.
    /// </summary>
    public static string GetString134() {
      string value;
      if ((((object) (value = CachedStrings[134])) == null)) {
        value = DecodeString(134, 1976, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1983 to 1987.
    /// </summary>
    public static string GetString135() {
      string value;
      if ((((object) (value = CachedStrings[135])) == null)) {
        value = DecodeString(135, 1983, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1988 to 1998.
    /// </summary>
    public static string GetString136() {
      string value;
      if ((((object) (value = CachedStrings[136])) == null)) {
        value = DecodeString(136, 1988, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 1999 to 2019.
    /// </summary>
    public static string GetString137() {
      string value;
      if ((((object) (value = CachedStrings[137])) == null)) {
        value = DecodeString(137, 1999, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2020 to 2023.
    /// </summary>
    public static string GetString138() {
      string value;
      if ((((object) (value = CachedStrings[138])) == null)) {
        value = DecodeString(138, 2020, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 2024, followed by another one-byte slice.
    /// </summary>
    public static string GetString139() {
      string value;
      if ((((object) (value = CachedStrings[139])) == null)) {
        value = DecodeString(139, 2024, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 2025.
    /// </summary>
    public static string GetString140() {
      string value;
      if ((((object) (value = CachedStrings[140])) == null)) {
        value = DecodeString(140, 2025, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2026 to 2034.
    /// </summary>
    public static string GetString141() {
      string value;
      if ((((object) (value = CachedStrings[141])) == null)) {
        value = DecodeString(141, 2026, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2035 to 2041.
    /// </summary>
    public static string GetString142() {
      string value;
      if ((((object) (value = CachedStrings[142])) == null)) {
        value = DecodeString(142, 2035, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2042 to 2057.
    /// </summary>
    public static string GetString143() {
      string value;
      if ((((object) (value = CachedStrings[143])) == null)) {
        value = DecodeString(143, 2042, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2058 to 2073, the same length as slot 143.
    /// </summary>
    public static string GetString144() {
      string value;
      if ((((object) (value = CachedStrings[144])) == null)) {
        value = DecodeString(144, 2058, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2074 to 2098.
    /// </summary>
    public static string GetString145() {
      string value;
      if ((((object) (value = CachedStrings[145])) == null)) {
        value = DecodeString(145, 2074, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2099 to 2111.
    /// </summary>
    public static string GetString146() {
      string value;
      if ((((object) (value = CachedStrings[146])) == null)) {
        value = DecodeString(146, 2099, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2112 to 2116.
    /// </summary>
    public static string GetString147() {
      string value;
      if ((((object) (value = CachedStrings[147])) == null)) {
        value = DecodeString(147, 2112, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2117 to 2126.
    /// </summary>
    public static string GetString148() {
      string value;
      if ((((object) (value = CachedStrings[148])) == null)) {
        value = DecodeString(148, 2117, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2127 to 2135.
    /// </summary>
    public static string GetString149() {
      string value;
      if ((((object) (value = CachedStrings[149])) == null)) {
        value = DecodeString(149, 2127, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2136 to 2148.
    /// </summary>
    public static string GetString150() {
      string value;
      if ((((object) (value = CachedStrings[150])) == null)) {
        value = DecodeString(150, 2136, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2149 to 2161.
    /// </summary>
    public static string GetString151() {
      string value;
      if ((((object) (value = CachedStrings[151])) == null)) {
        value = DecodeString(151, 2149, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2162 to 2176.
    /// </summary>
    public static string GetString152() {
      string value;
      if ((((object) (value = CachedStrings[152])) == null)) {
        value = DecodeString(152, 2162, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2177 to 2195.
    /// </summary>
    public static string GetString153() {
      string value;
      if ((((object) (value = CachedStrings[153])) == null)) {
        value = DecodeString(153, 2177, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2196 and 2197.
    /// </summary>
    public static string GetString154() {
      string value;
      if ((((object) (value = CachedStrings[154])) == null)) {
        value = DecodeString(154, 2196, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2198 to 2207.
    /// </summary>
    public static string GetString155() {
      string value;
      if ((((object) (value = CachedStrings[155])) == null)) {
        value = DecodeString(155, 2198, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2208 to 2211.
    /// </summary>
    public static string GetString156() {
      string value;
      if ((((object) (value = CachedStrings[156])) == null)) {
        value = DecodeString(156, 2208, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2212 to 2215.
    /// </summary>
    public static string GetString157() {
      string value;
      if ((((object) (value = CachedStrings[157])) == null)) {
        value = DecodeString(157, 2212, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2216 to 2226.
    /// </summary>
    public static string GetString158() {
      string value;
      if ((((object) (value = CachedStrings[158])) == null)) {
        value = DecodeString(158, 2216, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2227 to 2231.
    /// </summary>
    public static string GetString159() {
      string value;
      if ((((object) (value = CachedStrings[159])) == null)) {
        value = DecodeString(159, 2227, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2232 to 2242.
    /// </summary>
    public static string GetString160() {
      string value;
      if ((((object) (value = CachedStrings[160])) == null)) {
        value = DecodeString(160, 2232, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2243 to 2256; the longest slice follows at 2257.
    /// </summary>
    public static string GetString161() {
      string value;
      if ((((object) (value = CachedStrings[161])) == null)) {
        value = DecodeString(161, 2243, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// The longest slice, 139 bytes from 2257 to 2395; the first call here decodes the most bytes
    /// of any getter.
    /// </summary>
    public static string GetString162() {
      string value;
      if ((((object) (value = CachedStrings[162])) == null)) {
        value = DecodeString(162, 2257, 139);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 2396, which is 2257 + 139.
    /// </summary>
    public static string GetString163() {
      string value;
      if ((((object) (value = CachedStrings[163])) == null)) {
        value = DecodeString(163, 2396, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2397 to 2421.
    /// </summary>
    public static string GetString164() {
      string value;
      if ((((object) (value = CachedStrings[164])) == null)) {
        value = DecodeString(164, 2397, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2422 to 2437.
    /// </summary>
    public static string GetString165() {
      string value;
      if ((((object) (value = CachedStrings[165])) == null)) {
        value = DecodeString(165, 2422, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2438 to 2445.
    /// </summary>
    public static string GetString166() {
      string value;
      if ((((object) (value = CachedStrings[166])) == null)) {
        value = DecodeString(166, 2438, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2446 to 2502.
    /// </summary>
    public static string GetString167() {
      string value;
      if ((((object) (value = CachedStrings[167])) == null)) {
        value = DecodeString(167, 2446, 57);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2503 to 2505.
    /// </summary>
    public static string GetString168() {
      string value;
      if ((((object) (value = CachedStrings[168])) == null)) {
        value = DecodeString(168, 2503, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2506 to 2512.
    /// </summary>
    public static string GetString169() {
      string value;
      if ((((object) (value = CachedStrings[169])) == null)) {
        value = DecodeString(169, 2506, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2513 to 2524.
    /// </summary>
    public static string GetString170() {
      string value;
      if ((((object) (value = CachedStrings[170])) == null)) {
        value = DecodeString(170, 2513, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2525 to 2541.
    /// </summary>
    public static string GetString171() {
      string value;
      if ((((object) (value = CachedStrings[171])) == null)) {
        value = DecodeString(171, 2525, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2542 to 2557.
    /// </summary>
    public static string GetString172() {
      string value;
      if ((((object) (value = CachedStrings[172])) == null)) {
        value = DecodeString(172, 2542, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2558 to 2571.
    /// </summary>
    public static string GetString173() {
      string value;
      if ((((object) (value = CachedStrings[173])) == null)) {
        value = DecodeString(173, 2558, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2572 to 2592.
    /// </summary>
    public static string GetString174() {
      string value;
      if ((((object) (value = CachedStrings[174])) == null)) {
        value = DecodeString(174, 2572, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2593 to 2605.
    /// </summary>
    public static string GetString175() {
      string value;
      if ((((object) (value = CachedStrings[175])) == null)) {
        value = DecodeString(175, 2593, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2606 to 2618.
    /// </summary>
    public static string GetString176() {
      string value;
      if ((((object) (value = CachedStrings[176])) == null)) {
        value = DecodeString(176, 2606, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2619 to 2632.
    /// </summary>
    public static string GetString177() {
      string value;
      if ((((object) (value = CachedStrings[177])) == null)) {
        value = DecodeString(177, 2619, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2633 to 2678.
    /// </summary>
    public static string GetString178() {
      string value;
      if ((((object) (value = CachedStrings[178])) == null)) {
        value = DecodeString(178, 2633, 46);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2679 to 2685.
    /// </summary>
    public static string GetString179() {
      string value;
      if ((((object) (value = CachedStrings[179])) == null)) {
        value = DecodeString(179, 2679, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2686 to 2693.
    /// </summary>
    public static string GetString180() {
      string value;
      if ((((object) (value = CachedStrings[180])) == null)) {
        value = DecodeString(180, 2686, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2694 to 2700.
    /// </summary>
    public static string GetString181() {
      string value;
      if ((((object) (value = CachedStrings[181])) == null)) {
        value = DecodeString(181, 2694, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2701 to 2706.
    /// </summary>
    public static string GetString182() {
      string value;
      if ((((object) (value = CachedStrings[182])) == null)) {
        value = DecodeString(182, 2701, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2707 to 2730.
    /// </summary>
    public static string GetString183() {
      string value;
      if ((((object) (value = CachedStrings[183])) == null)) {
        value = DecodeString(183, 2707, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2731 to 2738.
    /// </summary>
    public static string GetString184() {
      string value;
      if ((((object) (value = CachedStrings[184])) == null)) {
        value = DecodeString(184, 2731, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2739 to 2745.
    /// </summary>
    public static string GetString185() {
      string value;
      if ((((object) (value = CachedStrings[185])) == null)) {
        value = DecodeString(185, 2739, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2746 to 2770.
    /// </summary>
    public static string GetString186() {
      string value;
      if ((((object) (value = CachedStrings[186])) == null)) {
        value = DecodeString(186, 2746, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2771 to 2779.
    /// </summary>
    public static string GetString187() {
      string value;
      if ((((object) (value = CachedStrings[187])) == null)) {
        value = DecodeString(187, 2771, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2780 to 2795.
    /// </summary>
    public static string GetString188() {
      string value;
      if ((((object) (value = CachedStrings[188])) == null)) {
        value = DecodeString(188, 2780, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2796 to 2800.
    /// </summary>
    public static string GetString189() {
      string value;
      if ((((object) (value = CachedStrings[189])) == null)) {
        value = DecodeString(189, 2796, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2801 to 2818.
    /// </summary>
    public static string GetString190() {
      string value;
      if ((((object) (value = CachedStrings[190])) == null)) {
        value = DecodeString(190, 2801, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2819 to 2836, the same length as slot 190.
    /// </summary>
    public static string GetString191() {
      string value;
      if ((((object) (value = CachedStrings[191])) == null)) {
        value = DecodeString(191, 2819, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2837 to 2848.
    /// </summary>
    public static string GetString192() {
      string value;
      if ((((object) (value = CachedStrings[192])) == null)) {
        value = DecodeString(192, 2837, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2849 to 2863.
    /// </summary>
    public static string GetString193() {
      string value;
      if ((((object) (value = CachedStrings[193])) == null)) {
        value = DecodeString(193, 2849, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2864 to 2875.
    /// </summary>
    public static string GetString194() {
      string value;
      if ((((object) (value = CachedStrings[194])) == null)) {
        value = DecodeString(194, 2864, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2876 to 2891.
    /// </summary>
    public static string GetString195() {
      string value;
      if ((((object) (value = CachedStrings[195])) == null)) {
        value = DecodeString(195, 2876, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2892 to 2917.
    /// </summary>
    public static string GetString196() {
      string value;
      if ((((object) (value = CachedStrings[196])) == null)) {
        value = DecodeString(196, 2892, 26);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2918 to 2932.
    /// </summary>
    public static string GetString197() {
      string value;
      if ((((object) (value = CachedStrings[197])) == null)) {
        value = DecodeString(197, 2918, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2933 to 2943.
    /// </summary>
    public static string GetString198() {
      string value;
      if ((((object) (value = CachedStrings[198])) == null)) {
        value = DecodeString(198, 2933, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2944 to 2946.
    /// </summary>
    public static string GetString199() {
      string value;
      if ((((object) (value = CachedStrings[199])) == null)) {
        value = DecodeString(199, 2944, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2947 to 2961.
    /// </summary>
    public static string GetString200() {
      string value;
      if ((((object) (value = CachedStrings[200])) == null)) {
        value = DecodeString(200, 2947, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2962 to 2975.
    /// </summary>
    public static string GetString201() {
      string value;
      if ((((object) (value = CachedStrings[201])) == null)) {
        value = DecodeString(201, 2962, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2976 to 2995.
    /// </summary>
    public static string GetString202() {
      string value;
      if ((((object) (value = CachedStrings[202])) == null)) {
        value = DecodeString(202, 2976, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 2996 to 3003.
    /// </summary>
    public static string GetString203() {
      string value;
      if ((((object) (value = CachedStrings[203])) == null)) {
        value = DecodeString(203, 2996, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3004 to 3007.
    /// </summary>
    public static string GetString204() {
      string value;
      if ((((object) (value = CachedStrings[204])) == null)) {
        value = DecodeString(204, 3004, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 3008, followed by another one-byte slice.
    /// </summary>
    public static string GetString205() {
      string value;
      if ((((object) (value = CachedStrings[205])) == null)) {
        value = DecodeString(205, 3008, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 3009.
    /// </summary>
    public static string GetString206() {
      string value;
      if ((((object) (value = CachedStrings[206])) == null)) {
        value = DecodeString(206, 3009, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3010 to 3020.
    /// </summary>
    public static string GetString207() {
      string value;
      if ((((object) (value = CachedStrings[207])) == null)) {
        value = DecodeString(207, 3010, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3021 to 3028.
    /// </summary>
    public static string GetString208() {
      string value;
      if ((((object) (value = CachedStrings[208])) == null)) {
        value = DecodeString(208, 3021, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3029 to 3061.
    /// </summary>
    public static string GetString209() {
      string value;
      if ((((object) (value = CachedStrings[209])) == null)) {
        value = DecodeString(209, 3029, 33);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3062 to 3108.
    /// </summary>
    public static string GetString210() {
      string value;
      if ((((object) (value = CachedStrings[210])) == null)) {
        value = DecodeString(210, 3062, 47);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3109 to 3118.
    /// </summary>
    public static string GetString211() {
      string value;
      if ((((object) (value = CachedStrings[211])) == null)) {
        value = DecodeString(211, 3109, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3119 to 3127.
    /// </summary>
    public static string GetString212() {
      string value;
      if ((((object) (value = CachedStrings[212])) == null)) {
        value = DecodeString(212, 3119, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3128 to 3139.
    /// </summary>
    public static string GetString213() {
      string value;
      if ((((object) (value = CachedStrings[213])) == null)) {
        value = DecodeString(213, 3128, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3140 to 3178.
    /// </summary>
    public static string GetString214() {
      string value;
      if ((((object) (value = CachedStrings[214])) == null)) {
        value = DecodeString(214, 3140, 39);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3179 to 3193.
    /// </summary>
    public static string GetString215() {
      string value;
      if ((((object) (value = CachedStrings[215])) == null)) {
        value = DecodeString(215, 3179, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3194 to 3202.
    /// </summary>
    public static string GetString216() {
      string value;
      if ((((object) (value = CachedStrings[216])) == null)) {
        value = DecodeString(216, 3194, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3203 to 3238.
    /// </summary>
    public static string GetString217() {
      string value;
      if ((((object) (value = CachedStrings[217])) == null)) {
        value = DecodeString(217, 3203, 36);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3239 to 3265.
    /// </summary>
    public static string GetString218() {
      string value;
      if ((((object) (value = CachedStrings[218])) == null)) {
        value = DecodeString(218, 3239, 27);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3266 to 3293.
    /// </summary>
    public static string GetString219() {
      string value;
      if ((((object) (value = CachedStrings[219])) == null)) {
        value = DecodeString(219, 3266, 28);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3294 to 3315.
    /// </summary>
    public static string GetString220() {
      string value;
      if ((((object) (value = CachedStrings[220])) == null)) {
        value = DecodeString(220, 3294, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3316 to 3335.
    /// </summary>
    public static string GetString221() {
      string value;
      if ((((object) (value = CachedStrings[221])) == null)) {
        value = DecodeString(221, 3316, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3336 to 3346.
    /// </summary>
    public static string GetString222() {
      string value;
      if ((((object) (value = CachedStrings[222])) == null)) {
        value = DecodeString(222, 3336, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3347 to 3378.
    /// </summary>
    public static string GetString223() {
      string value;
      if ((((object) (value = CachedStrings[223])) == null)) {
        value = DecodeString(223, 3347, 32);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3379 to 3415.
    /// </summary>
    public static string GetString224() {
      string value;
      if ((((object) (value = CachedStrings[224])) == null)) {
        value = DecodeString(224, 3379, 37);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3416 to 3428.
    /// </summary>
    public static string GetString225() {
      string value;
      if ((((object) (value = CachedStrings[225])) == null)) {
        value = DecodeString(225, 3416, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3429 to 3462.
    /// </summary>
    public static string GetString226() {
      string value;
      if ((((object) (value = CachedStrings[226])) == null)) {
        value = DecodeString(226, 3429, 34);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3463 to 3495.
    /// </summary>
    public static string GetString227() {
      string value;
      if ((((object) (value = CachedStrings[227])) == null)) {
        value = DecodeString(227, 3463, 33);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3496 to 3509.
    /// </summary>
    public static string GetString228() {
      string value;
      if ((((object) (value = CachedStrings[228])) == null)) {
        value = DecodeString(228, 3496, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3510 to 3520.
    /// </summary>
    public static string GetString229() {
      string value;
      if ((((object) (value = CachedStrings[229])) == null)) {
        value = DecodeString(229, 3510, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3521 to 3533.
    /// </summary>
    public static string GetString230() {
      string value;
      if ((((object) (value = CachedStrings[230])) == null)) {
        value = DecodeString(230, 3521, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3534 to 3553.
    /// </summary>
    public static string GetString231() {
      string value;
      if ((((object) (value = CachedStrings[231])) == null)) {
        value = DecodeString(231, 3534, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3554 to 3559.
    /// </summary>
    public static string GetString232() {
      string value;
      if ((((object) (value = CachedStrings[232])) == null)) {
        value = DecodeString(232, 3554, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3560 to 3562.
    /// </summary>
    public static string GetString233() {
      string value;
      if ((((object) (value = CachedStrings[233])) == null)) {
        value = DecodeString(233, 3560, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3563 to 3566.
    /// </summary>
    public static string GetString234() {
      string value;
      if ((((object) (value = CachedStrings[234])) == null)) {
        value = DecodeString(234, 3563, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3567 to 3573.
    /// </summary>
    public static string GetString235() {
      string value;
      if ((((object) (value = CachedStrings[235])) == null)) {
        value = DecodeString(235, 3567, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3574 to 3582.
    /// </summary>
    public static string GetString236() {
      string value;
      if ((((object) (value = CachedStrings[236])) == null)) {
        value = DecodeString(236, 3574, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3583 to 3611.
    /// </summary>
    public static string GetString237() {
      string value;
      if ((((object) (value = CachedStrings[237])) == null)) {
        value = DecodeString(237, 3583, 29);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3612 to 3640, the same length as slot 237.
    /// </summary>
    public static string GetString238() {
      string value;
      if ((((object) (value = CachedStrings[238])) == null)) {
        value = DecodeString(238, 3612, 29);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3641 to 3647.
    /// </summary>
    public static string GetString239() {
      string value;
      if ((((object) (value = CachedStrings[239])) == null)) {
        value = DecodeString(239, 3641, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3648 to 3668.
    /// </summary>
    public static string GetString240() {
      string value;
      if ((((object) (value = CachedStrings[240])) == null)) {
        value = DecodeString(240, 3648, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3669 to 3682.
    /// </summary>
    public static string GetString241() {
      string value;
      if ((((object) (value = CachedStrings[241])) == null)) {
        value = DecodeString(241, 3669, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3683 to 3704.
    /// </summary>
    public static string GetString242() {
      string value;
      if ((((object) (value = CachedStrings[242])) == null)) {
        value = DecodeString(242, 3683, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3705 to 3709.
    /// </summary>
    public static string GetString243() {
      string value;
      if ((((object) (value = CachedStrings[243])) == null)) {
        value = DecodeString(243, 3705, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3710 to 3735.
    /// </summary>
    public static string GetString244() {
      string value;
      if ((((object) (value = CachedStrings[244])) == null)) {
        value = DecodeString(244, 3710, 26);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3736 to 3746.
    /// </summary>
    public static string GetString245() {
      string value;
      if ((((object) (value = CachedStrings[245])) == null)) {
        value = DecodeString(245, 3736, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3747 to 3768.
    /// </summary>
    public static string GetString246() {
      string value;
      if ((((object) (value = CachedStrings[246])) == null)) {
        value = DecodeString(246, 3747, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3769 to 3775.
    /// </summary>
    public static string GetString247() {
      string value;
      if ((((object) (value = CachedStrings[247])) == null)) {
        value = DecodeString(247, 3769, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3776 to 3801.
    /// </summary>
    public static string GetString248() {
      string value;
      if ((((object) (value = CachedStrings[248])) == null)) {
        value = DecodeString(248, 3776, 26);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3802 to 3811.
    /// </summary>
    public static string GetString249() {
      string value;
      if ((((object) (value = CachedStrings[249])) == null)) {
        value = DecodeString(249, 3802, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3812 to 3834.
    /// </summary>
    public static string GetString250() {
      string value;
      if ((((object) (value = CachedStrings[250])) == null)) {
        value = DecodeString(250, 3812, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3835 to 3862.
    /// </summary>
    public static string GetString251() {
      string value;
      if ((((object) (value = CachedStrings[251])) == null)) {
        value = DecodeString(251, 3835, 28);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3863 to 3868.
    /// </summary>
    public static string GetString252() {
      string value;
      if ((((object) (value = CachedStrings[252])) == null)) {
        value = DecodeString(252, 3863, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3869 to 3893.
    /// </summary>
    public static string GetString253() {
      string value;
      if ((((object) (value = CachedStrings[253])) == null)) {
        value = DecodeString(253, 3869, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3894 to 3899.
    /// </summary>
    public static string GetString254() {
      string value;
      if ((((object) (value = CachedStrings[254])) == null)) {
        value = DecodeString(254, 3894, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3900 to 3911.
    /// </summary>
    public static string GetString255() {
      string value;
      if ((((object) (value = CachedStrings[255])) == null)) {
        value = DecodeString(255, 3900, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3912 to 3918.
    /// </summary>
    public static string GetString256() {
      string value;
      if ((((object) (value = CachedStrings[256])) == null)) {
        value = DecodeString(256, 3912, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3919 to 3937.
    /// </summary>
    public static string GetString257() {
      string value;
      if ((((object) (value = CachedStrings[257])) == null)) {
        value = DecodeString(257, 3919, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3938 to 3966.
    /// </summary>
    public static string GetString258() {
      string value;
      if ((((object) (value = CachedStrings[258])) == null)) {
        value = DecodeString(258, 3938, 29);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3967 to 3996.
    /// </summary>
    public static string GetString259() {
      string value;
      if ((((object) (value = CachedStrings[259])) == null)) {
        value = DecodeString(259, 3967, 30);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 3997.
    /// </summary>
    public static string GetString260() {
      string value;
      if ((((object) (value = CachedStrings[260])) == null)) {
        value = DecodeString(260, 3997, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 3998 to 4026.
    /// </summary>
    public static string GetString261() {
      string value;
      if ((((object) (value = CachedStrings[261])) == null)) {
        value = DecodeString(261, 3998, 29);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4027 to 4056.
    /// </summary>
    public static string GetString262() {
      string value;
      if ((((object) (value = CachedStrings[262])) == null)) {
        value = DecodeString(262, 4027, 30);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4057 to 4065.
    /// </summary>
    public static string GetString263() {
      string value;
      if ((((object) (value = CachedStrings[263])) == null)) {
        value = DecodeString(263, 4057, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4066 to 4074, the same length as slot 263.
    /// </summary>
    public static string GetString264() {
      string value;
      if ((((object) (value = CachedStrings[264])) == null)) {
        value = DecodeString(264, 4066, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4075 to 4080.
    /// </summary>
    public static string GetString265() {
      string value;
      if ((((object) (value = CachedStrings[265])) == null)) {
        value = DecodeString(265, 4075, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4081 to 4095.
    /// </summary>
    public static string GetString266() {
      string value;
      if ((((object) (value = CachedStrings[266])) == null)) {
        value = DecodeString(266, 4081, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4096 to 4107.
    /// </summary>
    public static string GetString267() {
      string value;
      if ((((object) (value = CachedStrings[267])) == null)) {
        value = DecodeString(267, 4096, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4108 to 4131.
    /// </summary>
    public static string GetString268() {
      string value;
      if ((((object) (value = CachedStrings[268])) == null)) {
        value = DecodeString(268, 4108, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4132 to 4144.
    /// </summary>
    public static string GetString269() {
      string value;
      if ((((object) (value = CachedStrings[269])) == null)) {
        value = DecodeString(269, 4132, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4145 to 4161.
    /// </summary>
    public static string GetString270() {
      string value;
      if ((((object) (value = CachedStrings[270])) == null)) {
        value = DecodeString(270, 4145, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4162 to 4177.
    /// </summary>
    public static string GetString271() {
      string value;
      if ((((object) (value = CachedStrings[271])) == null)) {
        value = DecodeString(271, 4162, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4178 to 4196.
    /// </summary>
    public static string GetString272() {
      string value;
      if ((((object) (value = CachedStrings[272])) == null)) {
        value = DecodeString(272, 4178, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4197 to 4214.
    /// </summary>
    public static string GetString273() {
      string value;
      if ((((object) (value = CachedStrings[273])) == null)) {
        value = DecodeString(273, 4197, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4215 to 4222.
    /// </summary>
    public static string GetString274() {
      string value;
      if ((((object) (value = CachedStrings[274])) == null)) {
        value = DecodeString(274, 4215, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4223 to 4230.
    /// </summary>
    public static string GetString275() {
      string value;
      if ((((object) (value = CachedStrings[275])) == null)) {
        value = DecodeString(275, 4223, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4231 to 4246.
    /// </summary>
    public static string GetString276() {
      string value;
      if ((((object) (value = CachedStrings[276])) == null)) {
        value = DecodeString(276, 4231, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4247 to 4253.
    /// </summary>
    public static string GetString277() {
      string value;
      if ((((object) (value = CachedStrings[277])) == null)) {
        value = DecodeString(277, 4247, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4254 to 4263.
    /// </summary>
    public static string GetString278() {
      string value;
      if ((((object) (value = CachedStrings[278])) == null)) {
        value = DecodeString(278, 4254, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4264 to 4267.
    /// </summary>
    public static string GetString279() {
      string value;
      if ((((object) (value = CachedStrings[279])) == null)) {
        value = DecodeString(279, 4264, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4268 to 4278.
    /// </summary>
    public static string GetString280() {
      string value;
      if ((((object) (value = CachedStrings[280])) == null)) {
        value = DecodeString(280, 4268, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4279 to 4286.
    /// </summary>
    public static string GetString281() {
      string value;
      if ((((object) (value = CachedStrings[281])) == null)) {
        value = DecodeString(281, 4279, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4287 to 4291.
    /// </summary>
    public static string GetString282() {
      string value;
      if ((((object) (value = CachedStrings[282])) == null)) {
        value = DecodeString(282, 4287, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4292 to 4295.
    /// </summary>
    public static string GetString283() {
      string value;
      if ((((object) (value = CachedStrings[283])) == null)) {
        value = DecodeString(283, 4292, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4296 to 4300.
    /// </summary>
    public static string GetString284() {
      string value;
      if ((((object) (value = CachedStrings[284])) == null)) {
        value = DecodeString(284, 4296, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4301 to 4314.
    /// </summary>
    public static string GetString285() {
      string value;
      if ((((object) (value = CachedStrings[285])) == null)) {
        value = DecodeString(285, 4301, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4315 to 4400, an 86-byte slice.
    /// </summary>
    public static string GetString286() {
      string value;
      if ((((object) (value = CachedStrings[286])) == null)) {
        value = DecodeString(286, 4315, 86);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4401 to 4476, a 76-byte slice.
    /// </summary>
    public static string GetString287() {
      string value;
      if ((((object) (value = CachedStrings[287])) == null)) {
        value = DecodeString(287, 4401, 76);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4477 to 4499.
    /// </summary>
    public static string GetString288() {
      string value;
      if ((((object) (value = CachedStrings[288])) == null)) {
        value = DecodeString(288, 4477, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4500 to 4522, the same length as slot 288.
    /// </summary>
    public static string GetString289() {
      string value;
      if ((((object) (value = CachedStrings[289])) == null)) {
        value = DecodeString(289, 4500, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4523 to 4585.
    /// </summary>
    public static string GetString290() {
      string value;
      if ((((object) (value = CachedStrings[290])) == null)) {
        value = DecodeString(290, 4523, 63);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4586 to 4598.
    /// </summary>
    public static string GetString291() {
      string value;
      if ((((object) (value = CachedStrings[291])) == null)) {
        value = DecodeString(291, 4586, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4599 to 4629.
    /// </summary>
    public static string GetString292() {
      string value;
      if ((((object) (value = CachedStrings[292])) == null)) {
        value = DecodeString(292, 4599, 31);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 4630.
    /// </summary>
    public static string GetString293() {
      string value;
      if ((((object) (value = CachedStrings[293])) == null)) {
        value = DecodeString(293, 4630, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4631 to 4639.
    /// </summary>
    public static string GetString294() {
      string value;
      if ((((object) (value = CachedStrings[294])) == null)) {
        value = DecodeString(294, 4631, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4640 to 4664.
    /// </summary>
    public static string GetString295() {
      string value;
      if ((((object) (value = CachedStrings[295])) == null)) {
        value = DecodeString(295, 4640, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4665 to 4696.
    /// </summary>
    public static string GetString296() {
      string value;
      if ((((object) (value = CachedStrings[296])) == null)) {
        value = DecodeString(296, 4665, 32);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4697 and 4698.
    /// </summary>
    public static string GetString297() {
      string value;
      if ((((object) (value = CachedStrings[297])) == null)) {
        value = DecodeString(297, 4697, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4699 to 4705.
    /// </summary>
    public static string GetString298() {
      string value;
      if ((((object) (value = CachedStrings[298])) == null)) {
        value = DecodeString(298, 4699, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4706 to 4718.
    /// </summary>
    public static string GetString299() {
      string value;
      if ((((object) (value = CachedStrings[299])) == null)) {
        value = DecodeString(299, 4706, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4719 to 4721.
    /// </summary>
    public static string GetString300() {
      string value;
      if ((((object) (value = CachedStrings[300])) == null)) {
        value = DecodeString(300, 4719, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4722 to 4739.
    /// </summary>
    public static string GetString301() {
      string value;
      if ((((object) (value = CachedStrings[301])) == null)) {
        value = DecodeString(301, 4722, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4740 to 4743.
    /// </summary>
    public static string GetString302() {
      string value;
      if ((((object) (value = CachedStrings[302])) == null)) {
        value = DecodeString(302, 4740, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4744 to 4778.
    /// </summary>
    public static string GetString303() {
      string value;
      if ((((object) (value = CachedStrings[303])) == null)) {
        value = DecodeString(303, 4744, 35);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4779 to 4820.
    /// </summary>
    public static string GetString304() {
      string value;
      if ((((object) (value = CachedStrings[304])) == null)) {
        value = DecodeString(304, 4779, 42);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4821 to 4827.
    /// </summary>
    public static string GetString305() {
      string value;
      if ((((object) (value = CachedStrings[305])) == null)) {
        value = DecodeString(305, 4821, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4828 to 4836.
    /// </summary>
    public static string GetString306() {
      string value;
      if ((((object) (value = CachedStrings[306])) == null)) {
        value = DecodeString(306, 4828, 9);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4837 to 4841.
    /// </summary>
    public static string GetString307() {
      string value;
      if ((((object) (value = CachedStrings[307])) == null)) {
        value = DecodeString(307, 4837, 5);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4842 to 4844.
    /// </summary>
    public static string GetString308() {
      string value;
      if ((((object) (value = CachedStrings[308])) == null)) {
        value = DecodeString(308, 4842, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4845 to 4870.
    /// </summary>
    public static string GetString309() {
      string value;
      if ((((object) (value = CachedStrings[309])) == null)) {
        value = DecodeString(309, 4845, 26);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4871 to 4887.
    /// </summary>
    public static string GetString310() {
      string value;
      if ((((object) (value = CachedStrings[310])) == null)) {
        value = DecodeString(310, 4871, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4888 to 4909.
    /// </summary>
    public static string GetString311() {
      string value;
      if ((((object) (value = CachedStrings[311])) == null)) {
        value = DecodeString(311, 4888, 22);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4910 to 4923.
    /// </summary>
    public static string GetString312() {
      string value;
      if ((((object) (value = CachedStrings[312])) == null)) {
        value = DecodeString(312, 4910, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4924 to 4938.
    /// </summary>
    public static string GetString313() {
      string value;
      if ((((object) (value = CachedStrings[313])) == null)) {
        value = DecodeString(313, 4924, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4939 to 4952.
    /// </summary>
    public static string GetString314() {
      string value;
      if ((((object) (value = CachedStrings[314])) == null)) {
        value = DecodeString(314, 4939, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4953 to 4967.
    /// </summary>
    public static string GetString315() {
      string value;
      if ((((object) (value = CachedStrings[315])) == null)) {
        value = DecodeString(315, 4953, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4968 to 4980.
    /// </summary>
    public static string GetString316() {
      string value;
      if ((((object) (value = CachedStrings[316])) == null)) {
        value = DecodeString(316, 4968, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 4981 to 4999.
    /// </summary>
    public static string GetString317() {
      string value;
      if ((((object) (value = CachedStrings[317])) == null)) {
        value = DecodeString(317, 4981, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5000 to 5016.
    /// </summary>
    public static string GetString318() {
      string value;
      if ((((object) (value = CachedStrings[318])) == null)) {
        value = DecodeString(318, 5000, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 5017.
    /// </summary>
    public static string GetString319() {
      string value;
      if ((((object) (value = CachedStrings[319])) == null)) {
        value = DecodeString(319, 5017, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5018 to 5036.
    /// </summary>
    public static string GetString320() {
      string value;
      if ((((object) (value = CachedStrings[320])) == null)) {
        value = DecodeString(320, 5018, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5037 to 5052.
    /// </summary>
    public static string GetString321() {
      string value;
      if ((((object) (value = CachedStrings[321])) == null)) {
        value = DecodeString(321, 5037, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5053 to 5060.
    /// </summary>
    public static string GetString322() {
      string value;
      if ((((object) (value = CachedStrings[322])) == null)) {
        value = DecodeString(322, 5053, 8);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5061 to 5070.
    /// </summary>
    public static string GetString323() {
      string value;
      if ((((object) (value = CachedStrings[323])) == null)) {
        value = DecodeString(323, 5061, 10);
      }
      return value ?? "";
    }
    /// <summary>
    /// One byte at 5071.
    /// </summary>
    public static string GetString324() {
      string value;
      if ((((object) (value = CachedStrings[324])) == null)) {
        value = DecodeString(324, 5071, 1);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5072 to 5086.
    /// </summary>
    public static string GetString325() {
      string value;
      if ((((object) (value = CachedStrings[325])) == null)) {
        value = DecodeString(325, 5072, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5087 to 5090.
    /// </summary>
    public static string GetString326() {
      string value;
      if ((((object) (value = CachedStrings[326])) == null)) {
        value = DecodeString(326, 5087, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5091 to 5096.
    /// </summary>
    public static string GetString327() {
      string value;
      if ((((object) (value = CachedStrings[327])) == null)) {
        value = DecodeString(327, 5091, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5097 to 5102, the same length as slot 327.
    /// </summary>
    public static string GetString328() {
      string value;
      if ((((object) (value = CachedStrings[328])) == null)) {
        value = DecodeString(328, 5097, 6);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5103 to 5126.
    /// </summary>
    public static string GetString329() {
      string value;
      if ((((object) (value = CachedStrings[329])) == null)) {
        value = DecodeString(329, 5103, 24);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5127 to 5151.
    /// </summary>
    public static string GetString330() {
      string value;
      if ((((object) (value = CachedStrings[330])) == null)) {
        value = DecodeString(330, 5127, 25);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5152 to 5162.
    /// </summary>
    public static string GetString331() {
      string value;
      if ((((object) (value = CachedStrings[331])) == null)) {
        value = DecodeString(331, 5152, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5163 to 5179.
    /// </summary>
    public static string GetString332() {
      string value;
      if ((((object) (value = CachedStrings[332])) == null)) {
        value = DecodeString(332, 5163, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5180 to 5194.
    /// </summary>
    public static string GetString333() {
      string value;
      if ((((object) (value = CachedStrings[333])) == null)) {
        value = DecodeString(333, 5180, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5195 to 5206.
    /// </summary>
    public static string GetString334() {
      string value;
      if ((((object) (value = CachedStrings[334])) == null)) {
        value = DecodeString(334, 5195, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5207 to 5295, an 89-byte slice.
    /// </summary>
    public static string GetString335() {
      string value;
      if ((((object) (value = CachedStrings[335])) == null)) {
        value = DecodeString(335, 5207, 89);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5296 to 5310.
    /// </summary>
    public static string GetString336() {
      string value;
      if ((((object) (value = CachedStrings[336])) == null)) {
        value = DecodeString(336, 5296, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5311 to 5322.
    /// </summary>
    public static string GetString337() {
      string value;
      if ((((object) (value = CachedStrings[337])) == null)) {
        value = DecodeString(337, 5311, 12);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5323 to 5414; at 92 bytes it is second in length only to slot 162.
    /// </summary>
    public static string GetString338() {
      string value;
      if ((((object) (value = CachedStrings[338])) == null)) {
        value = DecodeString(338, 5323, 92);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5415 to 5435.
    /// </summary>
    public static string GetString339() {
      string value;
      if ((((object) (value = CachedStrings[339])) == null)) {
        value = DecodeString(339, 5415, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5436 to 5446.
    /// </summary>
    public static string GetString340() {
      string value;
      if ((((object) (value = CachedStrings[340])) == null)) {
        value = DecodeString(340, 5436, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5447 to 5465.
    /// </summary>
    public static string GetString341() {
      string value;
      if ((((object) (value = CachedStrings[341])) == null)) {
        value = DecodeString(341, 5447, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5466 to 5468.
    /// </summary>
    public static string GetString342() {
      string value;
      if ((((object) (value = CachedStrings[342])) == null)) {
        value = DecodeString(342, 5466, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5469 to 5471, the same length as slot 342.
    /// </summary>
    public static string GetString343() {
      string value;
      if ((((object) (value = CachedStrings[343])) == null)) {
        value = DecodeString(343, 5469, 3);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5472 to 5478.
    /// </summary>
    public static string GetString344() {
      string value;
      if ((((object) (value = CachedStrings[344])) == null)) {
        value = DecodeString(344, 5472, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5479 to 5491.
    /// </summary>
    public static string GetString345() {
      string value;
      if ((((object) (value = CachedStrings[345])) == null)) {
        value = DecodeString(345, 5479, 13);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5492 to 5502.
    /// </summary>
    public static string GetString346() {
      string value;
      if ((((object) (value = CachedStrings[346])) == null)) {
        value = DecodeString(346, 5492, 11);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5503 to 5534.
    /// </summary>
    public static string GetString347() {
      string value;
      if ((((object) (value = CachedStrings[347])) == null)) {
        value = DecodeString(347, 5503, 32);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5535 to 5548.
    /// </summary>
    public static string GetString348() {
      string value;
      if ((((object) (value = CachedStrings[348])) == null)) {
        value = DecodeString(348, 5535, 14);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5549 to 5563.
    /// </summary>
    public static string GetString349() {
      string value;
      if ((((object) (value = CachedStrings[349])) == null)) {
        value = DecodeString(349, 5549, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5564 to 5579.
    /// </summary>
    public static string GetString350() {
      string value;
      if ((((object) (value = CachedStrings[350])) == null)) {
        value = DecodeString(350, 5564, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5580 to 5595, the same length as slot 350.
    /// </summary>
    public static string GetString351() {
      string value;
      if ((((object) (value = CachedStrings[351])) == null)) {
        value = DecodeString(351, 5580, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5596 to 5618.
    /// </summary>
    public static string GetString352() {
      string value;
      if ((((object) (value = CachedStrings[352])) == null)) {
        value = DecodeString(352, 5596, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5619 to 5679.
    /// </summary>
    public static string GetString353() {
      string value;
      if ((((object) (value = CachedStrings[353])) == null)) {
        value = DecodeString(353, 5619, 61);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5680 to 5743.
    /// </summary>
    public static string GetString354() {
      string value;
      if ((((object) (value = CachedStrings[354])) == null)) {
        value = DecodeString(354, 5680, 64);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5744 to 5762.
    /// </summary>
    public static string GetString355() {
      string value;
      if ((((object) (value = CachedStrings[355])) == null)) {
        value = DecodeString(355, 5744, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5763 and 5764.
    /// </summary>
    public static string GetString356() {
      string value;
      if ((((object) (value = CachedStrings[356])) == null)) {
        value = DecodeString(356, 5763, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5765 to 5785.
    /// </summary>
    public static string GetString357() {
      string value;
      if ((((object) (value = CachedStrings[357])) == null)) {
        value = DecodeString(357, 5765, 21);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5786 to 5802.
    /// </summary>
    public static string GetString358() {
      string value;
      if ((((object) (value = CachedStrings[358])) == null)) {
        value = DecodeString(358, 5786, 17);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5803 to 5822.
    /// </summary>
    public static string GetString359() {
      string value;
      if ((((object) (value = CachedStrings[359])) == null)) {
        value = DecodeString(359, 5803, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5823 to 5840.
    /// </summary>
    public static string GetString360() {
      string value;
      if ((((object) (value = CachedStrings[360])) == null)) {
        value = DecodeString(360, 5823, 18);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5841 to 5855.
    /// </summary>
    public static string GetString361() {
      string value;
      if ((((object) (value = CachedStrings[361])) == null)) {
        value = DecodeString(361, 5841, 15);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5856 to 5874.
    /// </summary>
    public static string GetString362() {
      string value;
      if ((((object) (value = CachedStrings[362])) == null)) {
        value = DecodeString(362, 5856, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5875 to 5893, the same length as slot 362.
    /// </summary>
    public static string GetString363() {
      string value;
      if ((((object) (value = CachedStrings[363])) == null)) {
        value = DecodeString(363, 5875, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5894 to 5909.
    /// </summary>
    public static string GetString364() {
      string value;
      if ((((object) (value = CachedStrings[364])) == null)) {
        value = DecodeString(364, 5894, 16);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5910 to 5929.
    /// </summary>
    public static string GetString365() {
      string value;
      if ((((object) (value = CachedStrings[365])) == null)) {
        value = DecodeString(365, 5910, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5930 to 5949, the same length as slot 365.
    /// </summary>
    public static string GetString366() {
      string value;
      if ((((object) (value = CachedStrings[366])) == null)) {
        value = DecodeString(366, 5930, 20);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5950 to 5956.
    /// </summary>
    public static string GetString367() {
      string value;
      if ((((object) (value = CachedStrings[367])) == null)) {
        value = DecodeString(367, 5950, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5957 and 5958.
    /// </summary>
    public static string GetString368() {
      string value;
      if ((((object) (value = CachedStrings[368])) == null)) {
        value = DecodeString(368, 5957, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5959 to 5965.
    /// </summary>
    public static string GetString369() {
      string value;
      if ((((object) (value = CachedStrings[369])) == null)) {
        value = DecodeString(369, 5959, 7);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5966 to 5984.
    /// </summary>
    public static string GetString370() {
      string value;
      if ((((object) (value = CachedStrings[370])) == null)) {
        value = DecodeString(370, 5966, 19);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 5985 to 6007.
    /// </summary>
    public static string GetString371() {
      string value;
      if ((((object) (value = CachedStrings[371])) == null)) {
        value = DecodeString(371, 5985, 23);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 6008 to 6011.
    /// </summary>
    public static string GetString372() {
      string value;
      if ((((object) (value = CachedStrings[372])) == null)) {
        value = DecodeString(372, 6008, 4);
      }
      return value ?? "";
    }
    /// <summary>
    /// Bytes 6012 and 6013.
    /// </summary>
    public static string GetString373() {
      string value;
      if ((((object) (value = CachedStrings[373])) == null)) {
        value = DecodeString(373, 6012, 2);
      }
      return value ?? "";
    }
    /// <summary>
    /// The last entry, bytes 6014 to 6023. This slice sets the 6024-byte minimum for EncodedData,
    /// and slot 374 sets the 375-element minimum for CachedStrings.
    /// </summary>
    public static string GetString374() {
      string value;
      if ((((object) (value = CachedStrings[374])) == null)) {
        value = DecodeString(374, 6014, 10);
      }
      return value ?? "";
    }
  }
}
