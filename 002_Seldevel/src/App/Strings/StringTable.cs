/*
 * Serves a fixed set of 376 strings from one shared UTF-8 byte buffer, decoding each string only
 * when it is first requested and keeping the result for later calls. Each numbered getter pairs
 * one cache slot with a byte offset and a byte length. On a miss the getter passes all three to
 * DecodeAndCache, which decodes that slice, stores the string in StringCache at that slot and
 * returns it. The slices lie end to end in getter order, so each offset equals the previous offset
 * plus the previous length, and the last slice ends at byte 6648. Both static arrays must be
 * assigned before the first getter runs, with StringCache holding at least 376 slots and
 * encodedData at least 6648 bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using App.Strings;
namespace App.Strings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes of every string, packed back to back with no separators or length
        /// prefixes, so the only way to find a string is the offset and length hard-coded in its
        /// getter. The highest byte any getter reads ends at 6648 (6645 + 3, from GetString375).
        /// Replacing the buffer with a shorter one, or with bytes in a different order, breaks
        /// every getter whose slice no longer lines up, even if the arrays are never resized.
        /// </summary>
        internal static byte[] encodedData;

        /// <summary>
        /// Has one slot per getter, indexed 0 to 375, where null means the string has not been
        /// decoded yet. Null is the only miss marker, and Encoding.GetString does not return null,
        /// so once a slot is filled the getter returns it from then on without reading encodedData.
        /// Setting a slot back to null makes the next call decode it again. A null array makes
        /// every getter throw NullReferenceException on its first read.
        /// </summary>
        internal static string[] StringCache;

        /// <summary>
        /// Decodes the byte slice [offset, offset + length) and stores the result at slot index
        /// before returning it, so that the caller's ?? check on the same slot hits on later calls.
        /// It does not look at the slot first. If two threads miss on the same slot at once, each
        /// decodes the same bytes and writes its own string, and the later write replaces the
        /// earlier one. The index must match the slot the getter checked; if it differed, that
        /// check would never see the stored value and every call would decode again.
        /// </summary>
        static string DecodeAndCache(int index, int offset, int length)
        {
            // length counts bytes, not chars, so slices holding multi-byte UTF-8 sequences give
            // strings shorter than length; for example, 3 bytes forming a single three-byte
            // sequence give a 1-char string. Encoding.UTF8 turns invalid byte sequences into
            // replacement characters instead of throwing. An offset or length that falls outside
            // the array throws ArgumentOutOfRangeException, and a null array throws
            // ArgumentNullException.
            var value = Encoding.UTF8.GetString(StringTable.encodedData, offset, length);
            // The getter has already read this slot through ??, so the index is known to be in
            // range by the time this write runs. Storing the string here, before returning, is
            // what turns every later call for this slot into a plain array read.
            StringTable.StringCache[index] = value;
            // The returned reference is the same one just stored, so this first call and all later
            // cache hits hand out one string object, unless a concurrent miss overwrites the slot.
            return value;
        }


        /// <summary>
        /// Each getter follows this pattern: read its own slot, and only if the slot is null,
        /// decode its slice and cache it. Here slot 0 maps to bytes 0 to 2, which is the start of
        /// the packed layout. Every later offset follows from the running sum of the lengths before
        /// it.
        /// </summary>
        public static string GetString0() => StringTable.StringCache[0] ?? DecodeAndCache(0, 0, 3);

        /// <summary>
        /// Offset 3 is where slice 0 ends (0 + 3). Its 41 bytes run through byte 43, and GetString2
        /// picks up at 44.
        /// </summary>
        public static string GetString1() => StringTable.StringCache[1] ?? DecodeAndCache(1, 3, 41);

        /// <summary>
        /// Starts at 44 (3 + 41) and reads 7 bytes, ending just before GetString3's offset of 51.
        /// </summary>
        public static string GetString2() => StringTable.StringCache[2] ?? DecodeAndCache(2, 44, 7);

        public static string GetString3() => StringTable.StringCache[3] ?? DecodeAndCache(3, 51, 3);

        public static string GetString4() => StringTable.StringCache[4] ?? DecodeAndCache(4, 54, 6);

        public static string GetString5() => StringTable.StringCache[5] ?? DecodeAndCache(5, 60, 8);

        public static string GetString6() => StringTable.StringCache[6] ?? DecodeAndCache(6, 68, 24);

        public static string GetString7() => StringTable.StringCache[7] ?? DecodeAndCache(7, 92, 17);

        public static string GetString8() => StringTable.StringCache[8] ?? DecodeAndCache(8, 109, 16);

        public static string GetString9() => StringTable.StringCache[9] ?? DecodeAndCache(9, 125, 18);

        /// <summary>
        /// A zero-length slice decodes to an empty string rather than null, so slot 10 is filled on
        /// the first call and returned from the cache afterwards, like any other slot. The slice
        /// takes up no bytes, which is why GetString11 starts at the same offset, 143 (125 + 18).
        /// </summary>
        public static string GetString10() => StringTable.StringCache[10] ?? DecodeAndCache(10, 143, 0);

        /// <summary>
        /// Reads bytes 143 to 257, 115 bytes in all. It begins where the empty slice 10 sits, and
        /// GetString12 follows at 258.
        /// </summary>
        public static string GetString11() => StringTable.StringCache[11] ?? DecodeAndCache(11, 143, 115);

        public static string GetString12() => StringTable.StringCache[12] ?? DecodeAndCache(12, 258, 2);

        /// <summary>
        /// A one-byte slice always decodes to exactly one char. A lone byte below 0x80 maps to
        /// itself, and any other lone byte is an incomplete UTF-8 sequence, which becomes one
        /// replacement character.
        /// </summary>
        public static string GetString13() => StringTable.StringCache[13] ?? DecodeAndCache(13, 260, 1);

        public static string GetString14() => StringTable.StringCache[14] ?? DecodeAndCache(14, 261, 7);

        public static string GetString15() => StringTable.StringCache[15] ?? DecodeAndCache(15, 268, 9);

        public static string GetString16() => StringTable.StringCache[16] ?? DecodeAndCache(16, 277, 3);

        public static string GetString17() => StringTable.StringCache[17] ?? DecodeAndCache(17, 280, 1);

        public static string GetString18() => StringTable.StringCache[18] ?? DecodeAndCache(18, 281, 2);

        /// <summary>
        /// Offset 283 is 281 + 2, the end of slot 18, and this slice's 11 bytes end at 294, where
        /// GetString20 begins.
        /// </summary>
        public static string GetString19() => StringTable.StringCache[19] ?? DecodeAndCache(19, 283, 11);

        public static string GetString20() => StringTable.StringCache[20] ?? DecodeAndCache(20, 294, 16);

        public static string GetString21() => StringTable.StringCache[21] ?? DecodeAndCache(21, 310, 4);

        public static string GetString22() => StringTable.StringCache[22] ?? DecodeAndCache(22, 314, 8);

        public static string GetString23() => StringTable.StringCache[23] ?? DecodeAndCache(23, 322, 2);

        public static string GetString24() => StringTable.StringCache[24] ?? DecodeAndCache(24, 324, 18);

        public static string GetString25() => StringTable.StringCache[25] ?? DecodeAndCache(25, 342, 1);

        public static string GetString26() => StringTable.StringCache[26] ?? DecodeAndCache(26, 343, 14);

        public static string GetString27() => StringTable.StringCache[27] ?? DecodeAndCache(27, 357, 25);

        /// <summary>
        /// Covers 36 bytes from 382 (357 + 25) to 417, and the next slice starts at 418.
        /// </summary>
        public static string GetString28() => StringTable.StringCache[28] ?? DecodeAndCache(28, 382, 36);

        public static string GetString29() => StringTable.StringCache[29] ?? DecodeAndCache(29, 418, 2);

        public static string GetString30() => StringTable.StringCache[30] ?? DecodeAndCache(30, 420, 1);

        public static string GetString31() => StringTable.StringCache[31] ?? DecodeAndCache(31, 421, 3);

        public static string GetString32() => StringTable.StringCache[32] ?? DecodeAndCache(32, 424, 1);

        public static string GetString33() => StringTable.StringCache[33] ?? DecodeAndCache(33, 425, 1);

        public static string GetString34() => StringTable.StringCache[34] ?? DecodeAndCache(34, 426, 4);

        public static string GetString35() => StringTable.StringCache[35] ?? DecodeAndCache(35, 430, 6);

        public static string GetString36() => StringTable.StringCache[36] ?? DecodeAndCache(36, 436, 5);

        public static string GetString37() => StringTable.StringCache[37] ?? DecodeAndCache(37, 441, 4);

        public static string GetString38() => StringTable.StringCache[38] ?? DecodeAndCache(38, 445, 8);

        public static string GetString39() => StringTable.StringCache[39] ?? DecodeAndCache(39, 453, 12);

        /// <summary>
        /// Covers bytes 465 to 503 (39 bytes). The offset comes from 453 + 12, the end of slot 39.
        /// </summary>
        public static string GetString40() => StringTable.StringCache[40] ?? DecodeAndCache(40, 465, 39);

        public static string GetString41() => StringTable.StringCache[41] ?? DecodeAndCache(41, 504, 7);

        public static string GetString42() => StringTable.StringCache[42] ?? DecodeAndCache(42, 511, 27);

        public static string GetString43() => StringTable.StringCache[43] ?? DecodeAndCache(43, 538, 2);

        public static string GetString44() => StringTable.StringCache[44] ?? DecodeAndCache(44, 540, 8);

        public static string GetString45() => StringTable.StringCache[45] ?? DecodeAndCache(45, 548, 32);

        public static string GetString46() => StringTable.StringCache[46] ?? DecodeAndCache(46, 580, 4);

        public static string GetString47() => StringTable.StringCache[47] ?? DecodeAndCache(47, 584, 10);

        public static string GetString48() => StringTable.StringCache[48] ?? DecodeAndCache(48, 594, 4);

        public static string GetString49() => StringTable.StringCache[49] ?? DecodeAndCache(49, 598, 5);

        public static string GetString50() => StringTable.StringCache[50] ?? DecodeAndCache(50, 603, 4);

        public static string GetString51() => StringTable.StringCache[51] ?? DecodeAndCache(51, 607, 10);

        public static string GetString52() => StringTable.StringCache[52] ?? DecodeAndCache(52, 617, 16);

        /// <summary>
        /// Covers 43 bytes starting at 633 (617 + 16) and ends at 676, which is GetString54's
        /// offset.
        /// </summary>
        public static string GetString53() => StringTable.StringCache[53] ?? DecodeAndCache(53, 633, 43);

        public static string GetString54() => StringTable.StringCache[54] ?? DecodeAndCache(54, 676, 33);

        public static string GetString55() => StringTable.StringCache[55] ?? DecodeAndCache(55, 709, 8);

        public static string GetString56() => StringTable.StringCache[56] ?? DecodeAndCache(56, 717, 16);

        public static string GetString57() => StringTable.StringCache[57] ?? DecodeAndCache(57, 733, 3);

        public static string GetString58() => StringTable.StringCache[58] ?? DecodeAndCache(58, 736, 4);

        /// <summary>
        /// This 75-byte slice runs from 740 to 814, and the single byte of slot 60 follows at 815.
        /// </summary>
        public static string GetString59() => StringTable.StringCache[59] ?? DecodeAndCache(59, 740, 75);

        public static string GetString60() => StringTable.StringCache[60] ?? DecodeAndCache(60, 815, 1);

        public static string GetString61() => StringTable.StringCache[61] ?? DecodeAndCache(61, 816, 3);

        public static string GetString62() => StringTable.StringCache[62] ?? DecodeAndCache(62, 819, 5);

        public static string GetString63() => StringTable.StringCache[63] ?? DecodeAndCache(63, 824, 5);

        public static string GetString64() => StringTable.StringCache[64] ?? DecodeAndCache(64, 829, 3);

        public static string GetString65() => StringTable.StringCache[65] ?? DecodeAndCache(65, 832, 6);

        /// <summary>
        /// Slots 66 and 67 are adjacent one-byte slices at 838 and 839. Each has its own cache
        /// slot, so calling one never fills the other.
        /// </summary>
        public static string GetString66() => StringTable.StringCache[66] ?? DecodeAndCache(66, 838, 1);

        public static string GetString67() => StringTable.StringCache[67] ?? DecodeAndCache(67, 839, 1);

        public static string GetString68() => StringTable.StringCache[68] ?? DecodeAndCache(68, 840, 6);

        public static string GetString69() => StringTable.StringCache[69] ?? DecodeAndCache(69, 846, 4);

        public static string GetString70() => StringTable.StringCache[70] ?? DecodeAndCache(70, 850, 4);

        public static string GetString71() => StringTable.StringCache[71] ?? DecodeAndCache(71, 854, 3);

        public static string GetString72() => StringTable.StringCache[72] ?? DecodeAndCache(72, 857, 2);

        public static string GetString73() => StringTable.StringCache[73] ?? DecodeAndCache(73, 859, 2);

        public static string GetString74() => StringTable.StringCache[74] ?? DecodeAndCache(74, 861, 7);

        public static string GetString75() => StringTable.StringCache[75] ?? DecodeAndCache(75, 868, 2);

        public static string GetString76() => StringTable.StringCache[76] ?? DecodeAndCache(76, 870, 5);

        public static string GetString77() => StringTable.StringCache[77] ?? DecodeAndCache(77, 875, 7);

        public static string GetString78() => StringTable.StringCache[78] ?? DecodeAndCache(78, 882, 7);

        public static string GetString79() => StringTable.StringCache[79] ?? DecodeAndCache(79, 889, 6);

        public static string GetString80() => StringTable.StringCache[80] ?? DecodeAndCache(80, 895, 7);

        public static string GetString81() => StringTable.StringCache[81] ?? DecodeAndCache(81, 902, 9);

        /// <summary>
        /// Offset 911 is 902 + 9, and the 26 bytes end at 937, where GetString83 starts.
        /// </summary>
        public static string GetString82() => StringTable.StringCache[82] ?? DecodeAndCache(82, 911, 26);

        public static string GetString83() => StringTable.StringCache[83] ?? DecodeAndCache(83, 937, 8);

        public static string GetString84() => StringTable.StringCache[84] ?? DecodeAndCache(84, 945, 13);

        public static string GetString85() => StringTable.StringCache[85] ?? DecodeAndCache(85, 958, 19);

        public static string GetString86() => StringTable.StringCache[86] ?? DecodeAndCache(86, 977, 4);

        public static string GetString87() => StringTable.StringCache[87] ?? DecodeAndCache(87, 981, 33);

        public static string GetString88() => StringTable.StringCache[88] ?? DecodeAndCache(88, 1014, 6);

        public static string GetString89() => StringTable.StringCache[89] ?? DecodeAndCache(89, 1020, 14);

        public static string GetString90() => StringTable.StringCache[90] ?? DecodeAndCache(90, 1034, 2);

        public static string GetString91() => StringTable.StringCache[91] ?? DecodeAndCache(91, 1036, 6);

        public static string GetString92() => StringTable.StringCache[92] ?? DecodeAndCache(92, 1042, 4);

        public static string GetString93() => StringTable.StringCache[93] ?? DecodeAndCache(93, 1046, 8);

        /// <summary>
        /// Slots 94 and 95 are both 29 bytes long, at 1054 and 1083 (1054 + 29). Equal lengths say
        /// nothing about equal content, because each reads its own bytes.
        /// </summary>
        public static string GetString94() => StringTable.StringCache[94] ?? DecodeAndCache(94, 1054, 29);

        /// <summary>
        /// Starts exactly where slot 94 ends and stops at 1112 (1083 + 29), which is GetString96's
        /// offset.
        /// </summary>
        public static string GetString95() => StringTable.StringCache[95] ?? DecodeAndCache(95, 1083, 29);

        public static string GetString96() => StringTable.StringCache[96] ?? DecodeAndCache(96, 1112, 10);

        public static string GetString97() => StringTable.StringCache[97] ?? DecodeAndCache(97, 1122, 22);

        public static string GetString98() => StringTable.StringCache[98] ?? DecodeAndCache(98, 1144, 24);

        public static string GetString99() => StringTable.StringCache[99] ?? DecodeAndCache(99, 1168, 14);

        public static string GetString100() => StringTable.StringCache[100] ?? DecodeAndCache(100, 1182, 12);

        public static string GetString101() => StringTable.StringCache[101] ?? DecodeAndCache(101, 1194, 7);

        public static string GetString102() => StringTable.StringCache[102] ?? DecodeAndCache(102, 1201, 14);

        public static string GetString103() => StringTable.StringCache[103] ?? DecodeAndCache(103, 1215, 16);

        public static string GetString104() => StringTable.StringCache[104] ?? DecodeAndCache(104, 1231, 6);

        public static string GetString105() => StringTable.StringCache[105] ?? DecodeAndCache(105, 1237, 10);

        public static string GetString106() => StringTable.StringCache[106] ?? DecodeAndCache(106, 1247, 17);

        /// <summary>
        /// From here through slot 120, most slices are one or two bytes long (1264, 1265, 1266 to
        /// 1267, and so on), each decoded and cached on its own.
        /// </summary>
        public static string GetString107() => StringTable.StringCache[107] ?? DecodeAndCache(107, 1264, 1);

        public static string GetString108() => StringTable.StringCache[108] ?? DecodeAndCache(108, 1265, 1);

        public static string GetString109() => StringTable.StringCache[109] ?? DecodeAndCache(109, 1266, 2);

        public static string GetString110() => StringTable.StringCache[110] ?? DecodeAndCache(110, 1268, 1);

        public static string GetString111() => StringTable.StringCache[111] ?? DecodeAndCache(111, 1269, 2);

        public static string GetString112() => StringTable.StringCache[112] ?? DecodeAndCache(112, 1271, 1);

        public static string GetString113() => StringTable.StringCache[113] ?? DecodeAndCache(113, 1272, 2);

        /// <summary>
        /// A 16-byte slice in the middle of that run of short ones, covering 1274 to 1289. Slot
        /// 115's single byte follows at 1290.
        /// </summary>
        public static string GetString114() => StringTable.StringCache[114] ?? DecodeAndCache(114, 1274, 16);

        public static string GetString115() => StringTable.StringCache[115] ?? DecodeAndCache(115, 1290, 1);

        public static string GetString116() => StringTable.StringCache[116] ?? DecodeAndCache(116, 1291, 2);

        public static string GetString117() => StringTable.StringCache[117] ?? DecodeAndCache(117, 1293, 1);

        public static string GetString118() => StringTable.StringCache[118] ?? DecodeAndCache(118, 1294, 1);

        public static string GetString119() => StringTable.StringCache[119] ?? DecodeAndCache(119, 1295, 4);

        /// <summary>
        /// Slot 120's one byte at 1299 ends the run of short slices. GetString121 then reads 6
        /// bytes from 1300.
        /// </summary>
        public static string GetString120() => StringTable.StringCache[120] ?? DecodeAndCache(120, 1299, 1);

        public static string GetString121() => StringTable.StringCache[121] ?? DecodeAndCache(121, 1300, 6);

        public static string GetString122() => StringTable.StringCache[122] ?? DecodeAndCache(122, 1306, 9);

        public static string GetString123() => StringTable.StringCache[123] ?? DecodeAndCache(123, 1315, 4);

        public static string GetString124() => StringTable.StringCache[124] ?? DecodeAndCache(124, 1319, 18);

        public static string GetString125() => StringTable.StringCache[125] ?? DecodeAndCache(125, 1337, 9);

        public static string GetString126() => StringTable.StringCache[126] ?? DecodeAndCache(126, 1346, 5);

        /// <summary>
        /// Offset 1351 is 1346 + 5, the end of slot 126, and this slice ends at 1356.
        /// </summary>
        public static string GetString127() => StringTable.StringCache[127] ?? DecodeAndCache(127, 1351, 5);

        public static string GetString128() => StringTable.StringCache[128] ?? DecodeAndCache(128, 1356, 21);

        public static string GetString129() => StringTable.StringCache[129] ?? DecodeAndCache(129, 1377, 13);

        public static string GetString130() => StringTable.StringCache[130] ?? DecodeAndCache(130, 1390, 1);

        public static string GetString131() => StringTable.StringCache[131] ?? DecodeAndCache(131, 1391, 4);

        public static string GetString132() => StringTable.StringCache[132] ?? DecodeAndCache(132, 1395, 12);

        public static string GetString133() => StringTable.StringCache[133] ?? DecodeAndCache(133, 1407, 3);

        public static string GetString134() => StringTable.StringCache[134] ?? DecodeAndCache(134, 1410, 10);

        public static string GetString135() => StringTable.StringCache[135] ?? DecodeAndCache(135, 1420, 3);

        public static string GetString136() => StringTable.StringCache[136] ?? DecodeAndCache(136, 1423, 4);

        public static string GetString137() => StringTable.StringCache[137] ?? DecodeAndCache(137, 1427, 3);

        /// <summary>
        /// Slots 137 to 140 each read 3 bytes, at 1427, 1430, 1433 and 1436. The run ends at 1439,
        /// where GetString141 starts.
        /// </summary>
        public static string GetString138() => StringTable.StringCache[138] ?? DecodeAndCache(138, 1430, 3);

        public static string GetString139() => StringTable.StringCache[139] ?? DecodeAndCache(139, 1433, 3);

        public static string GetString140() => StringTable.StringCache[140] ?? DecodeAndCache(140, 1436, 3);

        public static string GetString141() => StringTable.StringCache[141] ?? DecodeAndCache(141, 1439, 16);

        public static string GetString142() => StringTable.StringCache[142] ?? DecodeAndCache(142, 1455, 4);

        public static string GetString143() => StringTable.StringCache[143] ?? DecodeAndCache(143, 1459, 38);

        public static string GetString144() => StringTable.StringCache[144] ?? DecodeAndCache(144, 1497, 11);

        public static string GetString145() => StringTable.StringCache[145] ?? DecodeAndCache(145, 1508, 12);

        public static string GetString146() => StringTable.StringCache[146] ?? DecodeAndCache(146, 1520, 9);

        public static string GetString147() => StringTable.StringCache[147] ?? DecodeAndCache(147, 1529, 8);

        public static string GetString148() => StringTable.StringCache[148] ?? DecodeAndCache(148, 1537, 4);

        public static string GetString149() => StringTable.StringCache[149] ?? DecodeAndCache(149, 1541, 4);

        public static string GetString150() => StringTable.StringCache[150] ?? DecodeAndCache(150, 1545, 15);

        /// <summary>
        /// Covers 92 bytes from 1560 to 1651 (1545 + 15 = 1560), and slot 152 follows at 1652.
        /// </summary>
        public static string GetString151() => StringTable.StringCache[151] ?? DecodeAndCache(151, 1560, 92);

        public static string GetString152() => StringTable.StringCache[152] ?? DecodeAndCache(152, 1652, 28);

        public static string GetString153() => StringTable.StringCache[153] ?? DecodeAndCache(153, 1680, 29);

        public static string GetString154() => StringTable.StringCache[154] ?? DecodeAndCache(154, 1709, 13);

        public static string GetString155() => StringTable.StringCache[155] ?? DecodeAndCache(155, 1722, 9);

        public static string GetString156() => StringTable.StringCache[156] ?? DecodeAndCache(156, 1731, 1);

        public static string GetString157() => StringTable.StringCache[157] ?? DecodeAndCache(157, 1732, 32);

        public static string GetString158() => StringTable.StringCache[158] ?? DecodeAndCache(158, 1764, 30);

        public static string GetString159() => StringTable.StringCache[159] ?? DecodeAndCache(159, 1794, 26);

        public static string GetString160() => StringTable.StringCache[160] ?? DecodeAndCache(160, 1820, 1);

        public static string GetString161() => StringTable.StringCache[161] ?? DecodeAndCache(161, 1821, 4);

        public static string GetString162() => StringTable.StringCache[162] ?? DecodeAndCache(162, 1825, 1);

        public static string GetString163() => StringTable.StringCache[163] ?? DecodeAndCache(163, 1826, 5);

        public static string GetString164() => StringTable.StringCache[164] ?? DecodeAndCache(164, 1831, 4);

        public static string GetString165() => StringTable.StringCache[165] ?? DecodeAndCache(165, 1835, 3);

        public static string GetString166() => StringTable.StringCache[166] ?? DecodeAndCache(166, 1838, 6);

        public static string GetString167() => StringTable.StringCache[167] ?? DecodeAndCache(167, 1844, 18);

        public static string GetString168() => StringTable.StringCache[168] ?? DecodeAndCache(168, 1862, 1);

        /// <summary>
        /// At 271 bytes (1863 to 2133), this is the longest slice in the table; it is decoded once
        /// and then served from slot 169. GetString170 starts at 2134, which is 1863 + 271.
        /// </summary>
        public static string GetString169() => StringTable.StringCache[169] ?? DecodeAndCache(169, 1863, 271);

        public static string GetString170() => StringTable.StringCache[170] ?? DecodeAndCache(170, 2134, 25);

        public static string GetString171() => StringTable.StringCache[171] ?? DecodeAndCache(171, 2159, 9);

        public static string GetString172() => StringTable.StringCache[172] ?? DecodeAndCache(172, 2168, 13);

        public static string GetString173() => StringTable.StringCache[173] ?? DecodeAndCache(173, 2181, 5);

        public static string GetString174() => StringTable.StringCache[174] ?? DecodeAndCache(174, 2186, 6);

        public static string GetString175() => StringTable.StringCache[175] ?? DecodeAndCache(175, 2192, 11);

        public static string GetString176() => StringTable.StringCache[176] ?? DecodeAndCache(176, 2203, 6);

        public static string GetString177() => StringTable.StringCache[177] ?? DecodeAndCache(177, 2209, 2);

        public static string GetString178() => StringTable.StringCache[178] ?? DecodeAndCache(178, 2211, 15);

        public static string GetString179() => StringTable.StringCache[179] ?? DecodeAndCache(179, 2226, 4);

        public static string GetString180() => StringTable.StringCache[180] ?? DecodeAndCache(180, 2230, 48);

        public static string GetString181() => StringTable.StringCache[181] ?? DecodeAndCache(181, 2278, 4);

        public static string GetString182() => StringTable.StringCache[182] ?? DecodeAndCache(182, 2282, 43);

        public static string GetString183() => StringTable.StringCache[183] ?? DecodeAndCache(183, 2325, 4);

        public static string GetString184() => StringTable.StringCache[184] ?? DecodeAndCache(184, 2329, 5);

        public static string GetString185() => StringTable.StringCache[185] ?? DecodeAndCache(185, 2334, 13);

        public static string GetString186() => StringTable.StringCache[186] ?? DecodeAndCache(186, 2347, 3);

        /// <summary>
        /// Slots 187 and 188 are two long neighbouring slices: 157 bytes from 2350, then 155 bytes
        /// from 2507 (2350 + 157).
        /// </summary>
        public static string GetString187() => StringTable.StringCache[187] ?? DecodeAndCache(187, 2350, 157);

        /// <summary>
        /// Ends at 2662 (2507 + 155), which is exactly GetString189's offset.
        /// </summary>
        public static string GetString188() => StringTable.StringCache[188] ?? DecodeAndCache(188, 2507, 155);

        public static string GetString189() => StringTable.StringCache[189] ?? DecodeAndCache(189, 2662, 3);

        public static string GetString190() => StringTable.StringCache[190] ?? DecodeAndCache(190, 2665, 10);

        public static string GetString191() => StringTable.StringCache[191] ?? DecodeAndCache(191, 2675, 16);

        public static string GetString192() => StringTable.StringCache[192] ?? DecodeAndCache(192, 2691, 6);

        public static string GetString193() => StringTable.StringCache[193] ?? DecodeAndCache(193, 2697, 10);

        public static string GetString194() => StringTable.StringCache[194] ?? DecodeAndCache(194, 2707, 14);

        public static string GetString195() => StringTable.StringCache[195] ?? DecodeAndCache(195, 2721, 5);

        public static string GetString196() => StringTable.StringCache[196] ?? DecodeAndCache(196, 2726, 10);

        public static string GetString197() => StringTable.StringCache[197] ?? DecodeAndCache(197, 2736, 8);

        public static string GetString198() => StringTable.StringCache[198] ?? DecodeAndCache(198, 2744, 7);

        public static string GetString199() => StringTable.StringCache[199] ?? DecodeAndCache(199, 2751, 8);

        public static string GetString200() => StringTable.StringCache[200] ?? DecodeAndCache(200, 2759, 2);

        /// <summary>
        /// Offset 2761 is 2759 + 2, the end of slot 200, and the 19 bytes end at 2780.
        /// </summary>
        public static string GetString201() => StringTable.StringCache[201] ?? DecodeAndCache(201, 2761, 19);

        public static string GetString202() => StringTable.StringCache[202] ?? DecodeAndCache(202, 2780, 2);

        public static string GetString203() => StringTable.StringCache[203] ?? DecodeAndCache(203, 2782, 4);

        public static string GetString204() => StringTable.StringCache[204] ?? DecodeAndCache(204, 2786, 29);

        public static string GetString205() => StringTable.StringCache[205] ?? DecodeAndCache(205, 2815, 3);

        public static string GetString206() => StringTable.StringCache[206] ?? DecodeAndCache(206, 2818, 19);

        public static string GetString207() => StringTable.StringCache[207] ?? DecodeAndCache(207, 2837, 15);

        public static string GetString208() => StringTable.StringCache[208] ?? DecodeAndCache(208, 2852, 17);

        public static string GetString209() => StringTable.StringCache[209] ?? DecodeAndCache(209, 2869, 15);

        public static string GetString210() => StringTable.StringCache[210] ?? DecodeAndCache(210, 2884, 11);

        public static string GetString211() => StringTable.StringCache[211] ?? DecodeAndCache(211, 2895, 13);

        public static string GetString212() => StringTable.StringCache[212] ?? DecodeAndCache(212, 2908, 17);

        public static string GetString213() => StringTable.StringCache[213] ?? DecodeAndCache(213, 2925, 4);

        public static string GetString214() => StringTable.StringCache[214] ?? DecodeAndCache(214, 2929, 3);

        public static string GetString215() => StringTable.StringCache[215] ?? DecodeAndCache(215, 2932, 11);

        public static string GetString216() => StringTable.StringCache[216] ?? DecodeAndCache(216, 2943, 12);

        public static string GetString217() => StringTable.StringCache[217] ?? DecodeAndCache(217, 2955, 21);

        public static string GetString218() => StringTable.StringCache[218] ?? DecodeAndCache(218, 2976, 17);

        public static string GetString219() => StringTable.StringCache[219] ?? DecodeAndCache(219, 2993, 7);

        public static string GetString220() => StringTable.StringCache[220] ?? DecodeAndCache(220, 3000, 14);

        /// <summary>
        /// A 129-byte slice from 3014 (3000 + 14) to 3142, and slot 222 follows at 3143.
        /// </summary>
        public static string GetString221() => StringTable.StringCache[221] ?? DecodeAndCache(221, 3014, 129);

        public static string GetString222() => StringTable.StringCache[222] ?? DecodeAndCache(222, 3143, 37);

        public static string GetString223() => StringTable.StringCache[223] ?? DecodeAndCache(223, 3180, 12);

        public static string GetString224() => StringTable.StringCache[224] ?? DecodeAndCache(224, 3192, 54);

        public static string GetString225() => StringTable.StringCache[225] ?? DecodeAndCache(225, 3246, 11);

        public static string GetString226() => StringTable.StringCache[226] ?? DecodeAndCache(226, 3257, 81);

        public static string GetString227() => StringTable.StringCache[227] ?? DecodeAndCache(227, 3338, 37);

        public static string GetString228() => StringTable.StringCache[228] ?? DecodeAndCache(228, 3375, 13);

        public static string GetString229() => StringTable.StringCache[229] ?? DecodeAndCache(229, 3388, 58);

        public static string GetString230() => StringTable.StringCache[230] ?? DecodeAndCache(230, 3446, 16);

        public static string GetString231() => StringTable.StringCache[231] ?? DecodeAndCache(231, 3462, 95);

        public static string GetString232() => StringTable.StringCache[232] ?? DecodeAndCache(232, 3557, 37);

        public static string GetString233() => StringTable.StringCache[233] ?? DecodeAndCache(233, 3594, 22);

        public static string GetString234() => StringTable.StringCache[234] ?? DecodeAndCache(234, 3616, 55);

        public static string GetString235() => StringTable.StringCache[235] ?? DecodeAndCache(235, 3671, 10);

        /// <summary>
        /// Covers 159 bytes from 3681 (3671 + 10) and ends at 3840, where GetString237 starts.
        /// </summary>
        public static string GetString236() => StringTable.StringCache[236] ?? DecodeAndCache(236, 3681, 159);

        public static string GetString237() => StringTable.StringCache[237] ?? DecodeAndCache(237, 3840, 37);

        public static string GetString238() => StringTable.StringCache[238] ?? DecodeAndCache(238, 3877, 110);

        public static string GetString239() => StringTable.StringCache[239] ?? DecodeAndCache(239, 3987, 14);

        public static string GetString240() => StringTable.StringCache[240] ?? DecodeAndCache(240, 4001, 84);

        public static string GetString241() => StringTable.StringCache[241] ?? DecodeAndCache(241, 4085, 37);

        public static string GetString242() => StringTable.StringCache[242] ?? DecodeAndCache(242, 4122, 7);

        /// <summary>
        /// A 149-byte slice from 4129 (4122 + 7), ending at 4278 for slot 244.
        /// </summary>
        public static string GetString243() => StringTable.StringCache[243] ?? DecodeAndCache(243, 4129, 149);

        public static string GetString244() => StringTable.StringCache[244] ?? DecodeAndCache(244, 4278, 9);

        public static string GetString245() => StringTable.StringCache[245] ?? DecodeAndCache(245, 4287, 5);

        public static string GetString246() => StringTable.StringCache[246] ?? DecodeAndCache(246, 4292, 9);

        public static string GetString247() => StringTable.StringCache[247] ?? DecodeAndCache(247, 4301, 71);

        public static string GetString248() => StringTable.StringCache[248] ?? DecodeAndCache(248, 4372, 23);

        public static string GetString249() => StringTable.StringCache[249] ?? DecodeAndCache(249, 4395, 4);

        public static string GetString250() => StringTable.StringCache[250] ?? DecodeAndCache(250, 4399, 7);

        public static string GetString251() => StringTable.StringCache[251] ?? DecodeAndCache(251, 4406, 8);

        public static string GetString252() => StringTable.StringCache[252] ?? DecodeAndCache(252, 4414, 8);

        public static string GetString253() => StringTable.StringCache[253] ?? DecodeAndCache(253, 4422, 5);

        public static string GetString254() => StringTable.StringCache[254] ?? DecodeAndCache(254, 4427, 6);

        public static string GetString255() => StringTable.StringCache[255] ?? DecodeAndCache(255, 4433, 5);

        public static string GetString256() => StringTable.StringCache[256] ?? DecodeAndCache(256, 4438, 4);

        public static string GetString257() => StringTable.StringCache[257] ?? DecodeAndCache(257, 4442, 5);

        public static string GetString258() => StringTable.StringCache[258] ?? DecodeAndCache(258, 4447, 10);

        public static string GetString259() => StringTable.StringCache[259] ?? DecodeAndCache(259, 4457, 8);

        public static string GetString260() => StringTable.StringCache[260] ?? DecodeAndCache(260, 4465, 5);

        public static string GetString261() => StringTable.StringCache[261] ?? DecodeAndCache(261, 4470, 18);

        /// <summary>
        /// Slots 262 to 264 are three mid-sized slices in a row: 47 bytes at 4488, 45 at 4535 and
        /// 36 at 4580. Together they end at 4616.
        /// </summary>
        public static string GetString262() => StringTable.StringCache[262] ?? DecodeAndCache(262, 4488, 47);

        /// <summary>
        /// Starts at 4535, which is 4488 + 47.
        /// </summary>
        public static string GetString263() => StringTable.StringCache[263] ?? DecodeAndCache(263, 4535, 45);

        /// <summary>
        /// Ends at 4616 (4580 + 36), where slot 265's one byte sits.
        /// </summary>
        public static string GetString264() => StringTable.StringCache[264] ?? DecodeAndCache(264, 4580, 36);

        public static string GetString265() => StringTable.StringCache[265] ?? DecodeAndCache(265, 4616, 1);

        public static string GetString266() => StringTable.StringCache[266] ?? DecodeAndCache(266, 4617, 8);

        public static string GetString267() => StringTable.StringCache[267] ?? DecodeAndCache(267, 4625, 9);

        public static string GetString268() => StringTable.StringCache[268] ?? DecodeAndCache(268, 4634, 7);

        public static string GetString269() => StringTable.StringCache[269] ?? DecodeAndCache(269, 4641, 19);

        public static string GetString270() => StringTable.StringCache[270] ?? DecodeAndCache(270, 4660, 16);

        public static string GetString271() => StringTable.StringCache[271] ?? DecodeAndCache(271, 4676, 8);

        public static string GetString272() => StringTable.StringCache[272] ?? DecodeAndCache(272, 4684, 8);

        public static string GetString273() => StringTable.StringCache[273] ?? DecodeAndCache(273, 4692, 4);

        public static string GetString274() => StringTable.StringCache[274] ?? DecodeAndCache(274, 4696, 8);

        public static string GetString275() => StringTable.StringCache[275] ?? DecodeAndCache(275, 4704, 13);

        public static string GetString276() => StringTable.StringCache[276] ?? DecodeAndCache(276, 4717, 9);

        public static string GetString277() => StringTable.StringCache[277] ?? DecodeAndCache(277, 4726, 5);

        public static string GetString278() => StringTable.StringCache[278] ?? DecodeAndCache(278, 4731, 6);

        public static string GetString279() => StringTable.StringCache[279] ?? DecodeAndCache(279, 4737, 3);

        public static string GetString280() => StringTable.StringCache[280] ?? DecodeAndCache(280, 4740, 3);

        public static string GetString281() => StringTable.StringCache[281] ?? DecodeAndCache(281, 4743, 2);

        /// <summary>
        /// Offset 4745 is 4743 + 2, and this slice ends at 4749.
        /// </summary>
        public static string GetString282() => StringTable.StringCache[282] ?? DecodeAndCache(282, 4745, 4);

        public static string GetString283() => StringTable.StringCache[283] ?? DecodeAndCache(283, 4749, 8);

        public static string GetString284() => StringTable.StringCache[284] ?? DecodeAndCache(284, 4757, 3);

        public static string GetString285() => StringTable.StringCache[285] ?? DecodeAndCache(285, 4760, 14);

        public static string GetString286() => StringTable.StringCache[286] ?? DecodeAndCache(286, 4774, 10);

        public static string GetString287() => StringTable.StringCache[287] ?? DecodeAndCache(287, 4784, 14);

        public static string GetString288() => StringTable.StringCache[288] ?? DecodeAndCache(288, 4798, 7);

        public static string GetString289() => StringTable.StringCache[289] ?? DecodeAndCache(289, 4805, 9);

        /// <summary>
        /// A 75-byte slice from 4814 (4805 + 9) to 4888, and slot 291 starts at 4889.
        /// </summary>
        public static string GetString290() => StringTable.StringCache[290] ?? DecodeAndCache(290, 4814, 75);

        public static string GetString291() => StringTable.StringCache[291] ?? DecodeAndCache(291, 4889, 59);

        public static string GetString292() => StringTable.StringCache[292] ?? DecodeAndCache(292, 4948, 16);

        public static string GetString293() => StringTable.StringCache[293] ?? DecodeAndCache(293, 4964, 31);

        public static string GetString294() => StringTable.StringCache[294] ?? DecodeAndCache(294, 4995, 27);

        public static string GetString295() => StringTable.StringCache[295] ?? DecodeAndCache(295, 5022, 49);

        /// <summary>
        /// Slots 296 and 297 are both 19 bytes, at 5071 and 5090 (5071 + 19), and each is cached
        /// separately.
        /// </summary>
        public static string GetString296() => StringTable.StringCache[296] ?? DecodeAndCache(296, 5071, 19);

        /// <summary>
        /// Ends at 5109, where GetString298 begins.
        /// </summary>
        public static string GetString297() => StringTable.StringCache[297] ?? DecodeAndCache(297, 5090, 19);

        public static string GetString298() => StringTable.StringCache[298] ?? DecodeAndCache(298, 5109, 28);

        public static string GetString299() => StringTable.StringCache[299] ?? DecodeAndCache(299, 5137, 8);

        public static string GetString300() => StringTable.StringCache[300] ?? DecodeAndCache(300, 5145, 75);

        public static string GetString301() => StringTable.StringCache[301] ?? DecodeAndCache(301, 5220, 16);

        public static string GetString302() => StringTable.StringCache[302] ?? DecodeAndCache(302, 5236, 16);

        public static string GetString303() => StringTable.StringCache[303] ?? DecodeAndCache(303, 5252, 18);

        public static string GetString304() => StringTable.StringCache[304] ?? DecodeAndCache(304, 5270, 18);

        public static string GetString305() => StringTable.StringCache[305] ?? DecodeAndCache(305, 5288, 24);

        public static string GetString306() => StringTable.StringCache[306] ?? DecodeAndCache(306, 5312, 19);

        public static string GetString307() => StringTable.StringCache[307] ?? DecodeAndCache(307, 5331, 25);

        /// <summary>
        /// Covers 77 bytes from 5356 (5331 + 25), ending at 5433.
        /// </summary>
        public static string GetString308() => StringTable.StringCache[308] ?? DecodeAndCache(308, 5356, 77);

        public static string GetString309() => StringTable.StringCache[309] ?? DecodeAndCache(309, 5433, 30);

        public static string GetString310() => StringTable.StringCache[310] ?? DecodeAndCache(310, 5463, 15);

        public static string GetString311() => StringTable.StringCache[311] ?? DecodeAndCache(311, 5478, 11);

        public static string GetString312() => StringTable.StringCache[312] ?? DecodeAndCache(312, 5489, 36);

        public static string GetString313() => StringTable.StringCache[313] ?? DecodeAndCache(313, 5525, 1);

        public static string GetString314() => StringTable.StringCache[314] ?? DecodeAndCache(314, 5526, 3);

        /// <summary>
        /// A 138-byte slice from 5529 (5526 + 3) to 5666, and slot 316 follows at 5667.
        /// </summary>
        public static string GetString315() => StringTable.StringCache[315] ?? DecodeAndCache(315, 5529, 138);

        public static string GetString316() => StringTable.StringCache[316] ?? DecodeAndCache(316, 5667, 21);

        public static string GetString317() => StringTable.StringCache[317] ?? DecodeAndCache(317, 5688, 53);

        public static string GetString318() => StringTable.StringCache[318] ?? DecodeAndCache(318, 5741, 13);

        public static string GetString319() => StringTable.StringCache[319] ?? DecodeAndCache(319, 5754, 23);

        public static string GetString320() => StringTable.StringCache[320] ?? DecodeAndCache(320, 5777, 18);

        public static string GetString321() => StringTable.StringCache[321] ?? DecodeAndCache(321, 5795, 11);

        public static string GetString322() => StringTable.StringCache[322] ?? DecodeAndCache(322, 5806, 13);

        public static string GetString323() => StringTable.StringCache[323] ?? DecodeAndCache(323, 5819, 12);

        public static string GetString324() => StringTable.StringCache[324] ?? DecodeAndCache(324, 5831, 10);

        public static string GetString325() => StringTable.StringCache[325] ?? DecodeAndCache(325, 5841, 9);

        public static string GetString326() => StringTable.StringCache[326] ?? DecodeAndCache(326, 5850, 17);

        public static string GetString327() => StringTable.StringCache[327] ?? DecodeAndCache(327, 5867, 11);

        public static string GetString328() => StringTable.StringCache[328] ?? DecodeAndCache(328, 5878, 4);

        public static string GetString329() => StringTable.StringCache[329] ?? DecodeAndCache(329, 5882, 25);

        public static string GetString330() => StringTable.StringCache[330] ?? DecodeAndCache(330, 5907, 4);

        /// <summary>
        /// Offset 5911 is 5907 + 4, and these 11 bytes end at 5922.
        /// </summary>
        public static string GetString331() => StringTable.StringCache[331] ?? DecodeAndCache(331, 5911, 11);

        public static string GetString332() => StringTable.StringCache[332] ?? DecodeAndCache(332, 5922, 4);

        public static string GetString333() => StringTable.StringCache[333] ?? DecodeAndCache(333, 5926, 27);

        public static string GetString334() => StringTable.StringCache[334] ?? DecodeAndCache(334, 5953, 3);

        public static string GetString335() => StringTable.StringCache[335] ?? DecodeAndCache(335, 5956, 15);

        public static string GetString336() => StringTable.StringCache[336] ?? DecodeAndCache(336, 5971, 16);

        public static string GetString337() => StringTable.StringCache[337] ?? DecodeAndCache(337, 5987, 13);

        public static string GetString338() => StringTable.StringCache[338] ?? DecodeAndCache(338, 6000, 41);

        public static string GetString339() => StringTable.StringCache[339] ?? DecodeAndCache(339, 6041, 14);

        public static string GetString340() => StringTable.StringCache[340] ?? DecodeAndCache(340, 6055, 21);

        /// <summary>
        /// Slots 341 to 343 are three long slices back to back: 113 bytes at 6076, 118 at 6189 and
        /// 105 at 6307. Together they end at 6412.
        /// </summary>
        public static string GetString341() => StringTable.StringCache[341] ?? DecodeAndCache(341, 6076, 113);

        /// <summary>
        /// Starts at 6189, which is 6076 + 113.
        /// </summary>
        public static string GetString342() => StringTable.StringCache[342] ?? DecodeAndCache(342, 6189, 118);

        /// <summary>
        /// Ends at 6412 (6307 + 105), GetString344's offset.
        /// </summary>
        public static string GetString343() => StringTable.StringCache[343] ?? DecodeAndCache(343, 6307, 105);

        public static string GetString344() => StringTable.StringCache[344] ?? DecodeAndCache(344, 6412, 12);

        public static string GetString345() => StringTable.StringCache[345] ?? DecodeAndCache(345, 6424, 26);

        public static string GetString346() => StringTable.StringCache[346] ?? DecodeAndCache(346, 6450, 20);

        public static string GetString347() => StringTable.StringCache[347] ?? DecodeAndCache(347, 6470, 13);

        public static string GetString348() => StringTable.StringCache[348] ?? DecodeAndCache(348, 6483, 13);

        public static string GetString349() => StringTable.StringCache[349] ?? DecodeAndCache(349, 6496, 4);

        public static string GetString350() => StringTable.StringCache[350] ?? DecodeAndCache(350, 6500, 3);

        public static string GetString351() => StringTable.StringCache[351] ?? DecodeAndCache(351, 6503, 8);

        public static string GetString352() => StringTable.StringCache[352] ?? DecodeAndCache(352, 6511, 3);

        public static string GetString353() => StringTable.StringCache[353] ?? DecodeAndCache(353, 6514, 8);

        public static string GetString354() => StringTable.StringCache[354] ?? DecodeAndCache(354, 6522, 5);

        /// <summary>
        /// A 23-byte slice from 6527 (6522 + 5) to 6549.
        /// </summary>
        public static string GetString355() => StringTable.StringCache[355] ?? DecodeAndCache(355, 6527, 23);

        public static string GetString356() => StringTable.StringCache[356] ?? DecodeAndCache(356, 6550, 3);

        public static string GetString357() => StringTable.StringCache[357] ?? DecodeAndCache(357, 6553, 3);

        public static string GetString358() => StringTable.StringCache[358] ?? DecodeAndCache(358, 6556, 14);

        /// <summary>
        /// Slots 359 to 361 each read 3 bytes, at 6570, 6573 and 6576, and GetString362 continues
        /// at 6579.
        /// </summary>
        public static string GetString359() => StringTable.StringCache[359] ?? DecodeAndCache(359, 6570, 3);

        public static string GetString360() => StringTable.StringCache[360] ?? DecodeAndCache(360, 6573, 3);

        public static string GetString361() => StringTable.StringCache[361] ?? DecodeAndCache(361, 6576, 3);

        public static string GetString362() => StringTable.StringCache[362] ?? DecodeAndCache(362, 6579, 9);

        public static string GetString363() => StringTable.StringCache[363] ?? DecodeAndCache(363, 6588, 3);

        public static string GetString364() => StringTable.StringCache[364] ?? DecodeAndCache(364, 6591, 5);

        public static string GetString365() => StringTable.StringCache[365] ?? DecodeAndCache(365, 6596, 7);

        public static string GetString366() => StringTable.StringCache[366] ?? DecodeAndCache(366, 6603, 7);

        public static string GetString367() => StringTable.StringCache[367] ?? DecodeAndCache(367, 6610, 7);

        public static string GetString368() => StringTable.StringCache[368] ?? DecodeAndCache(368, 6617, 3);

        public static string GetString369() => StringTable.StringCache[369] ?? DecodeAndCache(369, 6620, 5);

        /// <summary>
        /// Slot 370 reads a single byte at 6625 (6620 + 5).
        /// </summary>
        public static string GetString370() => StringTable.StringCache[370] ?? DecodeAndCache(370, 6625, 1);

        public static string GetString371() => StringTable.StringCache[371] ?? DecodeAndCache(371, 6626, 3);

        public static string GetString372() => StringTable.StringCache[372] ?? DecodeAndCache(372, 6629, 6);

        public static string GetString373() => StringTable.StringCache[373] ?? DecodeAndCache(373, 6635, 5);

        public static string GetString374() => StringTable.StringCache[374] ?? DecodeAndCache(374, 6640, 5);

        /// <summary>
        /// This is the last slice, bytes 6645 to 6647. Its end, 6648, is the minimum length
        /// encodedData must have. Slot 375 is the highest index, so StringCache needs at least 376
        /// entries for every getter to work.
        /// </summary>
        public static string GetString375() => StringTable.StringCache[375] ?? DecodeAndCache(375, 6645, 3);
    }
}
