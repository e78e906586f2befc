/*
 * The storage layer's text, read through numbered getters. Each getter decodes its fixed slice of
 * the data array on first use and keeps the string in the cache; the slices are laid end to end.
 * The data is spaces where the text is lost, so those getters read blank.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Localization
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        internal static byte[] encodedData;

        internal static string[] cache;

        static StringTable()
        {
            cache = new string[821];
            encodedData = new byte[5536];
            for (int i = 0; i < encodedData.Length; i++)
                encodedData[i] = 0x20;
        }

        static string DecodeAndCache(int index, int offset, int length)
        {
            var value = Encoding.UTF8.GetString(encodedData, offset, length);
            cache[index] = value;
            return value;
        }

        public static string GetText0() => cache[0] ?? DecodeAndCache(0, 0, 16);

        public static string GetText1() => cache[1] ?? DecodeAndCache(1, 16, 16);

        public static string GetText2() => cache[2] ?? DecodeAndCache(2, 32, 16);

        public static string GetText3() => cache[3] ?? DecodeAndCache(3, 48, 16);

        public static string GetText4() => cache[4] ?? DecodeAndCache(4, 64, 16);

        public static string GetText5() => cache[5] ?? DecodeAndCache(5, 80, 16);

        public static string GetText6() => cache[6] ?? DecodeAndCache(6, 96, 16);

        public static string GetText7() => cache[7] ?? DecodeAndCache(7, 112, 16);

        public static string GetText8() => cache[8] ?? DecodeAndCache(8, 128, 16);

        public static string GetText14() => cache[14] ?? DecodeAndCache(14, 144, 16);

        public static string GetText16() => cache[16] ?? DecodeAndCache(16, 160, 16);

        public static string GetText17() => cache[17] ?? DecodeAndCache(17, 176, 16);

        public static string GetText18() => cache[18] ?? DecodeAndCache(18, 192, 16);

        public static string GetText19() => cache[19] ?? DecodeAndCache(19, 208, 16);

        public static string GetText20() => cache[20] ?? DecodeAndCache(20, 224, 16);

        public static string GetText21() => cache[21] ?? DecodeAndCache(21, 240, 16);

        public static string GetText22() => cache[22] ?? DecodeAndCache(22, 256, 16);

        public static string GetText23() => cache[23] ?? DecodeAndCache(23, 272, 16);

        public static string GetText24() => cache[24] ?? DecodeAndCache(24, 288, 16);

        public static string GetText25() => cache[25] ?? DecodeAndCache(25, 304, 16);

        public static string GetText26() => cache[26] ?? DecodeAndCache(26, 320, 16);

        public static string GetText27() => cache[27] ?? DecodeAndCache(27, 336, 16);

        public static string GetText28() => cache[28] ?? DecodeAndCache(28, 352, 16);

        public static string GetText29() => cache[29] ?? DecodeAndCache(29, 368, 16);

        public static string GetText30() => cache[30] ?? DecodeAndCache(30, 384, 16);

        public static string GetText31() => cache[31] ?? DecodeAndCache(31, 400, 16);

        public static string GetText32() => cache[32] ?? DecodeAndCache(32, 416, 16);

        public static string GetText33() => cache[33] ?? DecodeAndCache(33, 432, 16);

        public static string GetText34() => cache[34] ?? DecodeAndCache(34, 448, 16);

        public static string GetText35() => cache[35] ?? DecodeAndCache(35, 464, 16);

        public static string GetText36() => cache[36] ?? DecodeAndCache(36, 480, 16);

        public static string GetText37() => cache[37] ?? DecodeAndCache(37, 496, 16);

        public static string GetText38() => cache[38] ?? DecodeAndCache(38, 512, 16);

        public static string GetText39() => cache[39] ?? DecodeAndCache(39, 528, 16);

        public static string GetText40() => cache[40] ?? DecodeAndCache(40, 544, 16);

        public static string GetText41() => cache[41] ?? DecodeAndCache(41, 560, 16);

        public static string GetText42() => cache[42] ?? DecodeAndCache(42, 576, 16);

        public static string GetText43() => cache[43] ?? DecodeAndCache(43, 592, 16);

        public static string GetText44() => cache[44] ?? DecodeAndCache(44, 608, 16);

        public static string GetText45() => cache[45] ?? DecodeAndCache(45, 624, 16);

        public static string GetText46() => cache[46] ?? DecodeAndCache(46, 640, 16);

        public static string GetText47() => cache[47] ?? DecodeAndCache(47, 656, 16);

        public static string GetText48() => cache[48] ?? DecodeAndCache(48, 672, 16);

        public static string GetText49() => cache[49] ?? DecodeAndCache(49, 688, 16);

        public static string GetText50() => cache[50] ?? DecodeAndCache(50, 704, 16);

        public static string GetText51() => cache[51] ?? DecodeAndCache(51, 720, 16);

        public static string GetText52() => cache[52] ?? DecodeAndCache(52, 736, 16);

        public static string GetText53() => cache[53] ?? DecodeAndCache(53, 752, 16);

        public static string GetText54() => cache[54] ?? DecodeAndCache(54, 768, 16);

        public static string GetText55() => cache[55] ?? DecodeAndCache(55, 784, 16);

        public static string GetText56() => cache[56] ?? DecodeAndCache(56, 800, 16);

        public static string GetText57() => cache[57] ?? DecodeAndCache(57, 816, 16);

        public static string GetText58() => cache[58] ?? DecodeAndCache(58, 832, 16);

        public static string GetText59() => cache[59] ?? DecodeAndCache(59, 848, 16);

        public static string GetText60() => cache[60] ?? DecodeAndCache(60, 864, 16);

        public static string GetText61() => cache[61] ?? DecodeAndCache(61, 880, 16);

        public static string GetText62() => cache[62] ?? DecodeAndCache(62, 896, 16);

        public static string GetText63() => cache[63] ?? DecodeAndCache(63, 912, 16);

        public static string GetText64() => cache[64] ?? DecodeAndCache(64, 928, 16);

        public static string GetText65() => cache[65] ?? DecodeAndCache(65, 944, 16);

        public static string GetText66() => cache[66] ?? DecodeAndCache(66, 960, 16);

        public static string GetText68() => cache[68] ?? DecodeAndCache(68, 976, 16);

        public static string GetText70() => cache[70] ?? DecodeAndCache(70, 992, 16);

        public static string GetText76() => cache[76] ?? DecodeAndCache(76, 1008, 16);

        public static string GetText83() => cache[83] ?? DecodeAndCache(83, 1024, 16);

        public static string GetText108() => cache[108] ?? DecodeAndCache(108, 1040, 16);

        public static string GetText109() => cache[109] ?? DecodeAndCache(109, 1056, 16);

        public static string GetText110() => cache[110] ?? DecodeAndCache(110, 1072, 16);

        public static string GetText111() => cache[111] ?? DecodeAndCache(111, 1088, 16);

        public static string GetText112() => cache[112] ?? DecodeAndCache(112, 1104, 16);

        public static string GetText113() => cache[113] ?? DecodeAndCache(113, 1120, 16);

        public static string GetText114() => cache[114] ?? DecodeAndCache(114, 1136, 16);

        public static string GetText115() => cache[115] ?? DecodeAndCache(115, 1152, 16);

        public static string GetText116() => cache[116] ?? DecodeAndCache(116, 1168, 16);

        public static string GetText117() => cache[117] ?? DecodeAndCache(117, 1184, 16);

        public static string GetText118() => cache[118] ?? DecodeAndCache(118, 1200, 16);

        public static string GetText119() => cache[119] ?? DecodeAndCache(119, 1216, 16);

        public static string GetText120() => cache[120] ?? DecodeAndCache(120, 1232, 16);

        public static string GetText121() => cache[121] ?? DecodeAndCache(121, 1248, 16);

        public static string GetText122() => cache[122] ?? DecodeAndCache(122, 1264, 16);

        public static string GetText123() => cache[123] ?? DecodeAndCache(123, 1280, 16);

        public static string GetText124() => cache[124] ?? DecodeAndCache(124, 1296, 16);

        public static string GetText125() => cache[125] ?? DecodeAndCache(125, 1312, 16);

        public static string GetText126() => cache[126] ?? DecodeAndCache(126, 1328, 16);

        public static string GetText138() => cache[138] ?? DecodeAndCache(138, 1344, 16);

        public static string GetText139() => cache[139] ?? DecodeAndCache(139, 1360, 16);

        public static string GetText140() => cache[140] ?? DecodeAndCache(140, 1376, 16);

        public static string GetText141() => cache[141] ?? DecodeAndCache(141, 1392, 16);

        public static string GetText142() => cache[142] ?? DecodeAndCache(142, 1408, 16);

        public static string GetText143() => cache[143] ?? DecodeAndCache(143, 1424, 16);

        public static string GetText144() => cache[144] ?? DecodeAndCache(144, 1440, 16);

        public static string GetText145() => cache[145] ?? DecodeAndCache(145, 1456, 16);

        public static string GetText154() => cache[154] ?? DecodeAndCache(154, 1472, 16);

        public static string GetText155() => cache[155] ?? DecodeAndCache(155, 1488, 16);

        public static string GetText157() => cache[157] ?? DecodeAndCache(157, 1504, 16);

        public static string GetText161() => cache[161] ?? DecodeAndCache(161, 1520, 16);

        public static string GetText164() => cache[164] ?? DecodeAndCache(164, 1536, 16);

        public static string GetText181() => cache[181] ?? DecodeAndCache(181, 1552, 16);

        public static string GetText182() => cache[182] ?? DecodeAndCache(182, 1568, 16);

        public static string GetText183() => cache[183] ?? DecodeAndCache(183, 1584, 16);

        public static string GetText184() => cache[184] ?? DecodeAndCache(184, 1600, 16);

        public static string GetText186() => cache[186] ?? DecodeAndCache(186, 1616, 16);

        public static string GetText187() => cache[187] ?? DecodeAndCache(187, 1632, 16);

        public static string GetText188() => cache[188] ?? DecodeAndCache(188, 1648, 16);

        public static string GetText189() => cache[189] ?? DecodeAndCache(189, 1664, 16);

        public static string GetText190() => cache[190] ?? DecodeAndCache(190, 1680, 16);

        public static string GetText191() => cache[191] ?? DecodeAndCache(191, 1696, 16);

        public static string GetText192() => cache[192] ?? DecodeAndCache(192, 1712, 16);

        public static string GetText193() => cache[193] ?? DecodeAndCache(193, 1728, 16);

        public static string GetText194() => cache[194] ?? DecodeAndCache(194, 1744, 16);

        public static string GetText195() => cache[195] ?? DecodeAndCache(195, 1760, 16);

        public static string GetText198() => cache[198] ?? DecodeAndCache(198, 1776, 16);

        public static string GetText202() => cache[202] ?? DecodeAndCache(202, 1792, 16);

        public static string GetText203() => cache[203] ?? DecodeAndCache(203, 1808, 16);

        public static string GetText219() => cache[219] ?? DecodeAndCache(219, 1824, 16);

        public static string GetText238() => cache[238] ?? DecodeAndCache(238, 1840, 16);

        public static string GetText239() => cache[239] ?? DecodeAndCache(239, 1856, 16);

        public static string GetText240() => cache[240] ?? DecodeAndCache(240, 1872, 16);

        public static string GetText259() => cache[259] ?? DecodeAndCache(259, 1888, 16);

        public static string GetText269() => cache[269] ?? DecodeAndCache(269, 1904, 16);

        public static string GetText270() => cache[270] ?? DecodeAndCache(270, 1920, 16);

        public static string GetText271() => cache[271] ?? DecodeAndCache(271, 1936, 16);

        public static string GetText272() => cache[272] ?? DecodeAndCache(272, 1952, 16);

        public static string GetText273() => cache[273] ?? DecodeAndCache(273, 1968, 16);

        public static string GetText274() => cache[274] ?? DecodeAndCache(274, 1984, 16);

        public static string GetText275() => cache[275] ?? DecodeAndCache(275, 2000, 16);

        public static string GetText276() => cache[276] ?? DecodeAndCache(276, 2016, 16);

        public static string GetText277() => cache[277] ?? DecodeAndCache(277, 2032, 16);

        public static string GetText278() => cache[278] ?? DecodeAndCache(278, 2048, 16);

        public static string GetText279() => cache[279] ?? DecodeAndCache(279, 2064, 16);

        public static string GetText280() => cache[280] ?? DecodeAndCache(280, 2080, 16);

        public static string GetText281() => cache[281] ?? DecodeAndCache(281, 2096, 16);

        public static string GetText282() => cache[282] ?? DecodeAndCache(282, 2112, 16);

        public static string GetText283() => cache[283] ?? DecodeAndCache(283, 2128, 16);

        public static string GetText284() => cache[284] ?? DecodeAndCache(284, 2144, 16);

        public static string GetText285() => cache[285] ?? DecodeAndCache(285, 2160, 16);

        public static string GetText286() => cache[286] ?? DecodeAndCache(286, 2176, 16);

        public static string GetText287() => cache[287] ?? DecodeAndCache(287, 2192, 16);

        public static string GetText288() => cache[288] ?? DecodeAndCache(288, 2208, 16);

        public static string GetText289() => cache[289] ?? DecodeAndCache(289, 2224, 16);

        public static string GetText290() => cache[290] ?? DecodeAndCache(290, 2240, 16);

        public static string GetText291() => cache[291] ?? DecodeAndCache(291, 2256, 16);

        public static string GetText292() => cache[292] ?? DecodeAndCache(292, 2272, 16);

        public static string GetText293() => cache[293] ?? DecodeAndCache(293, 2288, 16);

        public static string GetText294() => cache[294] ?? DecodeAndCache(294, 2304, 16);

        public static string GetText295() => cache[295] ?? DecodeAndCache(295, 2320, 16);

        public static string GetText296() => cache[296] ?? DecodeAndCache(296, 2336, 16);

        public static string GetText297() => cache[297] ?? DecodeAndCache(297, 2352, 16);

        public static string GetText298() => cache[298] ?? DecodeAndCache(298, 2368, 16);

        public static string GetText299() => cache[299] ?? DecodeAndCache(299, 2384, 16);

        public static string GetText300() => cache[300] ?? DecodeAndCache(300, 2400, 16);

        public static string GetText301() => cache[301] ?? DecodeAndCache(301, 2416, 16);

        public static string GetText302() => cache[302] ?? DecodeAndCache(302, 2432, 16);

        public static string GetText303() => cache[303] ?? DecodeAndCache(303, 2448, 16);

        public static string GetText304() => cache[304] ?? DecodeAndCache(304, 2464, 16);

        public static string GetText305() => cache[305] ?? DecodeAndCache(305, 2480, 16);

        public static string GetText306() => cache[306] ?? DecodeAndCache(306, 2496, 16);

        public static string GetText307() => cache[307] ?? DecodeAndCache(307, 2512, 16);

        public static string GetText308() => cache[308] ?? DecodeAndCache(308, 2528, 16);

        public static string GetText309() => cache[309] ?? DecodeAndCache(309, 2544, 16);

        public static string GetText314() => cache[314] ?? DecodeAndCache(314, 2560, 16);

        public static string GetText330() => cache[330] ?? DecodeAndCache(330, 2576, 16);

        public static string GetText331() => cache[331] ?? DecodeAndCache(331, 2592, 16);

        public static string GetText332() => cache[332] ?? DecodeAndCache(332, 2608, 16);

        public static string GetText334() => cache[334] ?? DecodeAndCache(334, 2624, 16);

        public static string GetText335() => cache[335] ?? DecodeAndCache(335, 2640, 16);

        public static string GetText336() => cache[336] ?? DecodeAndCache(336, 2656, 16);

        public static string GetText337() => cache[337] ?? DecodeAndCache(337, 2672, 16);

        public static string GetText338() => cache[338] ?? DecodeAndCache(338, 2688, 16);

        public static string GetText339() => cache[339] ?? DecodeAndCache(339, 2704, 16);

        public static string GetText340() => cache[340] ?? DecodeAndCache(340, 2720, 16);

        public static string GetText341() => cache[341] ?? DecodeAndCache(341, 2736, 16);

        public static string GetText342() => cache[342] ?? DecodeAndCache(342, 2752, 16);

        public static string GetText343() => cache[343] ?? DecodeAndCache(343, 2768, 16);

        public static string GetText344() => cache[344] ?? DecodeAndCache(344, 2784, 16);

        public static string GetText345() => cache[345] ?? DecodeAndCache(345, 2800, 16);

        public static string GetText346() => cache[346] ?? DecodeAndCache(346, 2816, 16);

        public static string GetText347() => cache[347] ?? DecodeAndCache(347, 2832, 16);

        public static string GetText348() => cache[348] ?? DecodeAndCache(348, 2848, 16);

        public static string GetText349() => cache[349] ?? DecodeAndCache(349, 2864, 16);

        public static string GetText350() => cache[350] ?? DecodeAndCache(350, 2880, 16);

        public static string GetText351() => cache[351] ?? DecodeAndCache(351, 2896, 16);

        public static string GetText352() => cache[352] ?? DecodeAndCache(352, 2912, 16);

        public static string GetText353() => cache[353] ?? DecodeAndCache(353, 2928, 16);

        public static string GetText354() => cache[354] ?? DecodeAndCache(354, 2944, 16);

        public static string GetText355() => cache[355] ?? DecodeAndCache(355, 2960, 16);

        public static string GetText356() => cache[356] ?? DecodeAndCache(356, 2976, 16);

        public static string GetText357() => cache[357] ?? DecodeAndCache(357, 2992, 16);

        public static string GetText368() => cache[368] ?? DecodeAndCache(368, 3008, 16);

        public static string GetString380() => cache[380] ?? DecodeAndCache(380, 3024, 16);

        public static string GetString382() => cache[382] ?? DecodeAndCache(382, 3040, 16);

        public static string GetString383() => cache[383] ?? DecodeAndCache(383, 3056, 16);

        public static string GetString384() => cache[384] ?? DecodeAndCache(384, 3072, 16);

        public static string GetString385() => cache[385] ?? DecodeAndCache(385, 3088, 16);

        public static string GetString386() => cache[386] ?? DecodeAndCache(386, 3104, 16);

        public static string GetString387() => cache[387] ?? DecodeAndCache(387, 3120, 16);

        public static string GetString388() => cache[388] ?? DecodeAndCache(388, 3136, 16);

        public static string GetString389() => cache[389] ?? DecodeAndCache(389, 3152, 16);

        public static string GetString390() => cache[390] ?? DecodeAndCache(390, 3168, 16);

        public static string GetString391() => cache[391] ?? DecodeAndCache(391, 3184, 16);

        public static string GetString392() => cache[392] ?? DecodeAndCache(392, 3200, 16);

        public static string GetString393() => cache[393] ?? DecodeAndCache(393, 3216, 16);

        public static string GetString394() => cache[394] ?? DecodeAndCache(394, 3232, 16);

        public static string GetString437() => cache[437] ?? DecodeAndCache(437, 3248, 16);

        public static string GetString455() => cache[455] ?? DecodeAndCache(455, 3264, 16);

        public static string GetString484() => cache[484] ?? DecodeAndCache(484, 3280, 16);

        public static string GetString485() => cache[485] ?? DecodeAndCache(485, 3296, 16);

        public static string GetString486() => cache[486] ?? DecodeAndCache(486, 3312, 16);

        public static string GetString487() => cache[487] ?? DecodeAndCache(487, 3328, 16);

        public static string GetString488() => cache[488] ?? DecodeAndCache(488, 3344, 16);

        public static string GetString489() => cache[489] ?? DecodeAndCache(489, 3360, 16);

        public static string GetString490() => cache[490] ?? DecodeAndCache(490, 3376, 16);

        public static string GetString491() => cache[491] ?? DecodeAndCache(491, 3392, 16);

        public static string GetString492() => cache[492] ?? DecodeAndCache(492, 3408, 16);

        public static string GetString493() => cache[493] ?? DecodeAndCache(493, 3424, 16);

        public static string GetString494() => cache[494] ?? DecodeAndCache(494, 3440, 16);

        public static string GetString495() => cache[495] ?? DecodeAndCache(495, 3456, 16);

        public static string GetString496() => cache[496] ?? DecodeAndCache(496, 3472, 16);

        public static string GetString497() => cache[497] ?? DecodeAndCache(497, 3488, 16);

        public static string GetString498() => cache[498] ?? DecodeAndCache(498, 3504, 16);

        public static string GetString499() => cache[499] ?? DecodeAndCache(499, 3520, 16);

        public static string GetString500() => cache[500] ?? DecodeAndCache(500, 3536, 16);

        public static string GetString501() => cache[501] ?? DecodeAndCache(501, 3552, 16);

        public static string GetString502() => cache[502] ?? DecodeAndCache(502, 3568, 16);

        public static string GetString503() => cache[503] ?? DecodeAndCache(503, 3584, 16);

        public static string GetString504() => cache[504] ?? DecodeAndCache(504, 3600, 16);

        public static string GetString505() => cache[505] ?? DecodeAndCache(505, 3616, 16);

        public static string GetString506() => cache[506] ?? DecodeAndCache(506, 3632, 16);

        public static string GetString507() => cache[507] ?? DecodeAndCache(507, 3648, 16);

        public static string GetString508() => cache[508] ?? DecodeAndCache(508, 3664, 16);

        public static string GetString509() => cache[509] ?? DecodeAndCache(509, 3680, 16);

        public static string GetString510() => cache[510] ?? DecodeAndCache(510, 3696, 16);

        public static string GetString511() => cache[511] ?? DecodeAndCache(511, 3712, 16);

        public static string GetString572() => cache[572] ?? DecodeAndCache(572, 3728, 16);

        public static string GetString573() => cache[573] ?? DecodeAndCache(573, 3744, 16);

        public static string GetString598() => cache[598] ?? DecodeAndCache(598, 3760, 16);

        public static string GetString599() => cache[599] ?? DecodeAndCache(599, 3776, 16);

        public static string GetString602() => cache[602] ?? DecodeAndCache(602, 3792, 16);

        public static string GetString606() => cache[606] ?? DecodeAndCache(606, 3808, 16);

        public static string GetString607() => cache[607] ?? DecodeAndCache(607, 3824, 16);

        public static string GetString608() => cache[608] ?? DecodeAndCache(608, 3840, 16);

        public static string GetString673() => cache[673] ?? DecodeAndCache(673, 3856, 16);

        public static string GetString689() => cache[689] ?? DecodeAndCache(689, 3872, 16);

        public static string GetString690() => cache[690] ?? DecodeAndCache(690, 3888, 16);

        public static string GetString691() => cache[691] ?? DecodeAndCache(691, 3904, 16);

        public static string GetString692() => cache[692] ?? DecodeAndCache(692, 3920, 16);

        public static string GetString693() => cache[693] ?? DecodeAndCache(693, 3936, 16);

        public static string GetString694() => cache[694] ?? DecodeAndCache(694, 3952, 16);

        public static string GetString695() => cache[695] ?? DecodeAndCache(695, 3968, 16);

        public static string GetString696() => cache[696] ?? DecodeAndCache(696, 3984, 16);

        public static string GetString697() => cache[697] ?? DecodeAndCache(697, 4000, 16);

        public static string GetString698() => cache[698] ?? DecodeAndCache(698, 4016, 16);

        public static string GetString699() => cache[699] ?? DecodeAndCache(699, 4032, 16);

        public static string GetString700() => cache[700] ?? DecodeAndCache(700, 4048, 16);

        public static string GetString701() => cache[701] ?? DecodeAndCache(701, 4064, 16);

        public static string GetString702() => cache[702] ?? DecodeAndCache(702, 4080, 16);

        public static string GetString703() => cache[703] ?? DecodeAndCache(703, 4096, 16);

        public static string GetString704() => cache[704] ?? DecodeAndCache(704, 4112, 16);

        public static string GetString705() => cache[705] ?? DecodeAndCache(705, 4128, 16);

        public static string GetString706() => cache[706] ?? DecodeAndCache(706, 4144, 16);

        public static string GetString707() => cache[707] ?? DecodeAndCache(707, 4160, 16);

        public static string GetString708() => cache[708] ?? DecodeAndCache(708, 4176, 16);

        public static string GetString709() => cache[709] ?? DecodeAndCache(709, 4192, 16);

        public static string GetString710() => cache[710] ?? DecodeAndCache(710, 4208, 16);

        public static string GetString711() => cache[711] ?? DecodeAndCache(711, 4224, 16);

        public static string GetString712() => cache[712] ?? DecodeAndCache(712, 4240, 16);

        public static string GetString713() => cache[713] ?? DecodeAndCache(713, 4256, 16);

        public static string GetString714() => cache[714] ?? DecodeAndCache(714, 4272, 16);

        public static string GetString715() => cache[715] ?? DecodeAndCache(715, 4288, 16);

        public static string GetString716() => cache[716] ?? DecodeAndCache(716, 4304, 16);

        public static string GetString717() => cache[717] ?? DecodeAndCache(717, 4320, 16);

        public static string GetString718() => cache[718] ?? DecodeAndCache(718, 4336, 16);

        public static string GetString719() => cache[719] ?? DecodeAndCache(719, 4352, 16);

        public static string GetString720() => cache[720] ?? DecodeAndCache(720, 4368, 16);

        public static string GetString721() => cache[721] ?? DecodeAndCache(721, 4384, 16);

        public static string GetString722() => cache[722] ?? DecodeAndCache(722, 4400, 16);

        public static string GetString723() => cache[723] ?? DecodeAndCache(723, 4416, 16);

        public static string GetString724() => cache[724] ?? DecodeAndCache(724, 4432, 16);

        public static string GetString725() => cache[725] ?? DecodeAndCache(725, 4448, 16);

        public static string GetString726() => cache[726] ?? DecodeAndCache(726, 4464, 16);

        public static string GetString727() => cache[727] ?? DecodeAndCache(727, 4480, 16);

        public static string GetString728() => cache[728] ?? DecodeAndCache(728, 4496, 16);

        public static string GetString729() => cache[729] ?? DecodeAndCache(729, 4512, 16);

        public static string GetString730() => cache[730] ?? DecodeAndCache(730, 4528, 16);

        public static string GetString731() => cache[731] ?? DecodeAndCache(731, 4544, 16);

        public static string GetString732() => cache[732] ?? DecodeAndCache(732, 4560, 16);

        public static string GetString733() => cache[733] ?? DecodeAndCache(733, 4576, 16);

        public static string GetString734() => cache[734] ?? DecodeAndCache(734, 4592, 16);

        public static string GetString735() => cache[735] ?? DecodeAndCache(735, 4608, 16);

        public static string GetString736() => cache[736] ?? DecodeAndCache(736, 4624, 16);

        public static string GetString737() => cache[737] ?? DecodeAndCache(737, 4640, 16);

        public static string GetString738() => cache[738] ?? DecodeAndCache(738, 4656, 16);

        public static string GetString739() => cache[739] ?? DecodeAndCache(739, 4672, 16);

        public static string GetString759() => cache[759] ?? DecodeAndCache(759, 4688, 16);

        public static string GetString767() => cache[767] ?? DecodeAndCache(767, 4704, 16);

        public static string GetString768() => cache[768] ?? DecodeAndCache(768, 4720, 16);

        public static string GetString769() => cache[769] ?? DecodeAndCache(769, 4736, 16);

        public static string GetString770() => cache[770] ?? DecodeAndCache(770, 4752, 16);

        public static string GetString771() => cache[771] ?? DecodeAndCache(771, 4768, 16);

        public static string GetString772() => cache[772] ?? DecodeAndCache(772, 4784, 16);

        public static string GetString773() => cache[773] ?? DecodeAndCache(773, 4800, 16);

        public static string GetString776() => cache[776] ?? DecodeAndCache(776, 4816, 16);

        public static string GetString777() => cache[777] ?? DecodeAndCache(777, 4832, 16);

        public static string GetString778() => cache[778] ?? DecodeAndCache(778, 4848, 16);

        public static string GetString779() => cache[779] ?? DecodeAndCache(779, 4864, 16);

        public static string GetString780() => cache[780] ?? DecodeAndCache(780, 4880, 16);

        public static string GetString781() => cache[781] ?? DecodeAndCache(781, 4896, 16);

        public static string GetString782() => cache[782] ?? DecodeAndCache(782, 4912, 16);

        public static string GetString783() => cache[783] ?? DecodeAndCache(783, 4928, 16);

        public static string GetString784() => cache[784] ?? DecodeAndCache(784, 4944, 16);

        public static string GetString785() => cache[785] ?? DecodeAndCache(785, 4960, 16);

        public static string GetString786() => cache[786] ?? DecodeAndCache(786, 4976, 16);

        public static string GetString787() => cache[787] ?? DecodeAndCache(787, 4992, 16);

        public static string GetString788() => cache[788] ?? DecodeAndCache(788, 5008, 16);

        public static string GetString789() => cache[789] ?? DecodeAndCache(789, 5024, 16);

        public static string GetString790() => cache[790] ?? DecodeAndCache(790, 5040, 16);

        public static string GetString791() => cache[791] ?? DecodeAndCache(791, 5056, 16);

        public static string GetString792() => cache[792] ?? DecodeAndCache(792, 5072, 16);

        public static string GetString793() => cache[793] ?? DecodeAndCache(793, 5088, 16);

        public static string GetString794() => cache[794] ?? DecodeAndCache(794, 5104, 16);

        public static string GetString795() => cache[795] ?? DecodeAndCache(795, 5120, 16);

        public static string GetString796() => cache[796] ?? DecodeAndCache(796, 5136, 16);

        public static string GetString797() => cache[797] ?? DecodeAndCache(797, 5152, 16);

        public static string GetString798() => cache[798] ?? DecodeAndCache(798, 5168, 16);

        public static string GetString799() => cache[799] ?? DecodeAndCache(799, 5184, 16);

        public static string GetString800() => cache[800] ?? DecodeAndCache(800, 5200, 16);

        public static string GetString801() => cache[801] ?? DecodeAndCache(801, 5216, 16);

        public static string GetString802() => cache[802] ?? DecodeAndCache(802, 5232, 16);

        public static string GetString803() => cache[803] ?? DecodeAndCache(803, 5248, 16);

        public static string GetString804() => cache[804] ?? DecodeAndCache(804, 5264, 16);

        public static string GetString805() => cache[805] ?? DecodeAndCache(805, 5280, 16);

        public static string GetString806() => cache[806] ?? DecodeAndCache(806, 5296, 16);

        public static string GetString807() => cache[807] ?? DecodeAndCache(807, 5312, 16);

        public static string GetString808() => cache[808] ?? DecodeAndCache(808, 5328, 16);

        public static string GetString809() => cache[809] ?? DecodeAndCache(809, 5344, 16);

        public static string GetString810() => cache[810] ?? DecodeAndCache(810, 5360, 16);

        public static string GetString811() => cache[811] ?? DecodeAndCache(811, 5376, 16);

        public static string GetString812() => cache[812] ?? DecodeAndCache(812, 5392, 16);

        public static string GetString813() => cache[813] ?? DecodeAndCache(813, 5408, 16);

        public static string GetString814() => cache[814] ?? DecodeAndCache(814, 5424, 16);

        public static string GetString815() => cache[815] ?? DecodeAndCache(815, 5440, 16);

        public static string GetString816() => cache[816] ?? DecodeAndCache(816, 5456, 16);

        public static string GetString817() => cache[817] ?? DecodeAndCache(817, 5472, 16);

        public static string GetString818() => cache[818] ?? DecodeAndCache(818, 5488, 16);

        public static string GetString819() => cache[819] ?? DecodeAndCache(819, 5504, 16);

        public static string GetString820() => cache[820] ?? DecodeAndCache(820, 5520, 16);
    }
}
