/*
 * Holds every message literal of the library as UTF-8 bytes in one array and decodes each literal
 * on first request. The static constructor allocates a 59-entry cache and transforms the byte
 * array in place. Each GetLiteralN then returns cache[N], or decodes its fixed slice through
 * DecodeLiteral, which stores the result for later calls. The slices are laid end to end, each
 * starting where the previous one ends.
 */
using System;
using System.Runtime.InteropServices;

namespace Localization
{
    /// <summary>
    /// String table for the project.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class Messages
    {
        #region StringTable 
        /// <summary>
        /// Filled and transformed once by the static constructor. The runtime runs that constructor
        /// before any member of the class is used, so the getters always see the transformed bytes.
        /// </summary>
        internal static byte[] encodedData;
        /// <summary>
        /// One slot per literal, indexed by the number in the getter's name. A null entry means the
        /// literal has not been decoded yet.
        /// </summary>
        internal static string[] cache;

        /// <summary>
        /// Two threads reading the same literal for the first time may both decode it. Each stores
        /// an equal string, and later calls return the stored one.
        /// </summary>
        private static string DecodeLiteral(int index, int offset, int length)
        {
            // Encoding.UTF8.GetString throws ArgumentOutOfRangeException if offset plus length
            // passes the end of the array.
            string literal = System.Text.Encoding.UTF8.GetString(encodedData, offset, length);
            // The string is stored before returning so later calls skip decoding. No code in the
            // class clears a slot once it is filled.
            cache[index] = literal;
            return literal;
        }

        public static string GetLiteral0()
        {
            // Literal 0 spans bytes 0 to 52, so literal 1 starts at 53. Every later offset equals
            // the previous offset plus its length.
            return cache[0] ?? DecodeLiteral(0, 0, 53);
        }

        public static string GetLiteral1()
        {
            return cache[1] ?? DecodeLiteral(1, 53, 2);
        }

        public static string GetLiteral2()
        {
            return cache[2] ?? DecodeLiteral(2, 55, 6);
        }

        public static string GetLiteral3()
        {
            return cache[3] ?? DecodeLiteral(3, 61, 42);
        }

        public static string GetLiteral4()
        {
            return cache[4] ?? DecodeLiteral(4, 103, 1);
        }

        public static string GetLiteral5()
        {
            return cache[5] ?? DecodeLiteral(5, 104, 6);
        }

        public static string GetLiteral6()
        {
            return cache[6] ?? DecodeLiteral(6, 110, 2);
        }

        public static string GetLiteral7()
        {
            return cache[7] ?? DecodeLiteral(7, 112, 28);
        }

        public static string GetLiteral8()
        {
            return cache[8] ?? DecodeLiteral(8, 140, 34);
        }

        public static string GetLiteral9()
        {
            return cache[9] ?? DecodeLiteral(9, 174, 62);
        }

        public static string GetLiteral10()
        {
            return cache[10] ?? DecodeLiteral(10, 236, 1);
        }

        public static string GetLiteral11()
        {
            // Returned by DecodeToGuid when the decoded bytes are not 16 long. This slice has
            // length 0, so literal 12 begins at the same offset, 237.
            return cache[11] ?? DecodeLiteral(11, 237, 0);
        }

        public static string GetLiteral12()
        {
            return cache[12] ?? DecodeLiteral(12, 237, 32);
        }

        public static string GetLiteral13()
        {
            return cache[13] ?? DecodeLiteral(13, 269, 5);
        }

        public static string GetLiteral14()
        {
            return cache[14] ?? DecodeLiteral(14, 274, 12);
        }

        public static string GetLiteral15()
        {
            return cache[15] ?? DecodeLiteral(15, 286, 31);
        }

        public static string GetLiteral16()
        {
            return cache[16] ?? DecodeLiteral(16, 317, 4);
        }

        public static string GetLiteral17()
        {
            return cache[17] ?? DecodeLiteral(17, 321, 16);
        }

        public static string GetLiteral18()
        {
            return cache[18] ?? DecodeLiteral(18, 337, 16);
        }

        public static string GetLiteral19()
        {
            return cache[19] ?? DecodeLiteral(19, 353, 62);
        }

        public static string GetLiteral20()
        {
            return cache[20] ?? DecodeLiteral(20, 415, 36);
        }

        public static string GetLiteral21()
        {
            return cache[21] ?? DecodeLiteral(21, 451, 46);
        }

        public static string GetLiteral22()
        {
            return cache[22] ?? DecodeLiteral(22, 497, 3);
        }

        public static string GetLiteral23()
        {
            return cache[23] ?? DecodeLiteral(23, 500, 1);
        }

        public static string GetLiteral24()
        {
            return cache[24] ?? DecodeLiteral(24, 501, 3);
        }

        public static string GetLiteral25()
        {
            return cache[25] ?? DecodeLiteral(25, 504, 1);
        }

        public static string GetLiteral26()
        {
            return cache[26] ?? DecodeLiteral(26, 505, 1);
        }

        public static string GetLiteral27()
        {
            return cache[27] ?? DecodeLiteral(27, 506, 2);
        }

        public static string GetLiteral28()
        {
            return cache[28] ?? DecodeLiteral(28, 508, 2);
        }

        public static string GetLiteral29()
        {
            return cache[29] ?? DecodeLiteral(29, 510, 2);
        }

        public static string GetLiteral30()
        {
            return cache[30] ?? DecodeLiteral(30, 512, 2);
        }

        public static string GetLiteral31()
        {
            return cache[31] ?? DecodeLiteral(31, 514, 4);
        }

        public static string GetLiteral32()
        {
            return cache[32] ?? DecodeLiteral(32, 518, 23);
        }

        public static string GetLiteral33()
        {
            return cache[33] ?? DecodeLiteral(33, 541, 1);
        }

        public static string GetLiteral34()
        {
            return cache[34] ?? DecodeLiteral(34, 542, 9);
        }

        public static string GetLiteral35()
        {
            return cache[35] ?? DecodeLiteral(35, 551, 4);
        }

        public static string GetLiteral36()
        {
            return cache[36] ?? DecodeLiteral(36, 555, 3);
        }

        public static string GetLiteral37()
        {
            return cache[37] ?? DecodeLiteral(37, 558, 4);
        }

        public static string GetLiteral38()
        {
            return cache[38] ?? DecodeLiteral(38, 562, 6);
        }

        public static string GetLiteral39()
        {
            return cache[39] ?? DecodeLiteral(39, 568, 6);
        }

        public static string GetLiteral40()
        {
            return cache[40] ?? DecodeLiteral(40, 574, 1);
        }

        public static string GetLiteral41()
        {
            return cache[41] ?? DecodeLiteral(41, 575, 18);
        }

        public static string GetLiteral42()
        {
            return cache[42] ?? DecodeLiteral(42, 593, 31);
        }

        public static string GetLiteral43()
        {
            return cache[43] ?? DecodeLiteral(43, 624, 30);
        }

        public static string GetLiteral44()
        {
            // RandomIdGenerator reads this as its alphabet. The slice is 36 bytes long.
            return cache[44] ?? DecodeLiteral(44, 654, 36);
        }

        public static string GetLiteral45()
        {
            // Appended to the queue id to name the dispatcher thread of ThreadLimitedTaskQueue.
            return cache[45] ?? DecodeLiteral(45, 690, 13);
        }

        public static string GetLiteral46()
        {
            // Used as the string.Format pattern for worker thread names, with the queue id and the
            // slot number as its two arguments.
            return cache[46] ?? DecodeLiteral(46, 703, 14);
        }

        public static string GetLiteral47()
        {
            // Appended after the rejected input text in the message thrown by EncodeGuid.
            return cache[47] ?? DecodeLiteral(47, 717, 25);
        }

        public static string GetLiteral48()
        {
            // The message of a LockAcquisitionException created without arguments.
            return cache[48] ?? DecodeLiteral(48, 742, 24);
        }

        public static string GetLiteral49()
        {
            // The prefix that the LockAcquisitionException(string) constructor places before the
            // caller's text.
            return cache[49] ?? DecodeLiteral(49, 766, 26);
        }

        public static string GetLiteral50()
        {
            return cache[50] ?? DecodeLiteral(50, 792, 28);
        }

        public static string GetLiteral51()
        {
            return cache[51] ?? DecodeLiteral(51, 820, 7);
        }

        public static string GetLiteral52()
        {
            return cache[52] ?? DecodeLiteral(52, 827, 52);
        }

        public static string GetLiteral53()
        {
            return cache[53] ?? DecodeLiteral(53, 879, 6);
        }

        public static string GetLiteral54()
        {
            return cache[54] ?? DecodeLiteral(54, 885, 4);
        }

        public static string GetLiteral55()
        {
            // AsyncLock.WaitAsync passes this to the single-string ArgumentOutOfRangeException
            // constructor, which takes it as the parameter name.
            return cache[55] ?? DecodeLiteral(55, 889, 7);
        }

        public static string GetLiteral56()
        {
            // The text placed before the owner name in ScopedAsyncLock's timeout message.
            return cache[56] ?? DecodeLiteral(56, 896, 25);
        }

        public static string GetLiteral57()
        {
            // Appended after the owner name to finish that timeout message.
            return cache[57] ?? DecodeLiteral(57, 921, 2);
        }

        public static string GetLiteral58()
        {
            // The key under which ScopedAsyncLock stores the stack trace in the exception's Data.
            // This is the last slice, ending at byte 937, so the array must hold at least 937
            // bytes.
            return cache[58] ?? DecodeLiteral(58, 923, 14);
        }

        static Messages()
        {
            // A size of 59 covers indices 0 to 58, exactly one slot per getter.
            cache = new string[59];
            // DecodeLiteral reads these bytes as UTF-8 only after the loop below has run over
            // them. XOR undoes itself, so applying the same loop again would turn the decoded text
            // back into these stored values.
            encodedData = new byte[] {
				239, 217, 218, 198, 220, 143, 197, 195, 212, 204, 203, 200, 200, 192, 132, 201, 213, 220, 152, 216, 
				221, 203, 213, 210, 220, 147, 217, 223, 150, 243, 209, 215, 229, 254, 230, 234, 235, 195, 227, 234, 
				229, 234, 238, 230, 213, 243, 246, 228, 238, 254, 255, 224, 190, 179, 188, 255, 231, 245, 246, 244, 
				228, 212, 245, 251, 132, 132, 156, 201, 139, 129, 159, 152, 144, 134, 192, 148, 136, 148, 148, 128, 
				153, 146, 158, 144, 155, 155, 220, 150, 155, 157, 148, 209, 153, 145, 212, 177, 171, 191, 173, 157, 
				167, 162, 169, 237, 226, 183, 175, 174, 173, 231, 169, 182, 187, 181, 248, 188, 166, 171, 174, 188, 
				242, 176, 184, 176, 164, 182, 183, 161, 79, 89, 8, 94, 79, 92, 12, 75, 77, 86, 78, 69, 79, 73, 82, 68, 
				86, 82, 92, 25, 91, 81, 88, 84, 92, 84, 16, 82, 94, 86, 70, 84, 105, 127, 109, 123, 46, 120, 109, 
				126, 34, 101, 111, 116, 104, 99, 52, 52, 40, 40, 44, 44, 40, 40, 36, 36, 83, 81, 83, 85, 83, 81, 83, 
				93, 35, 33, 35, 37, 35, 33, 35, 61, 51, 49, 51, 53, 51, 49, 51, 61, 35, 33, 25, 27, 29, 27, 25, 27, 
				21, 27, 25, 27, 29, 27, 25, 27, 37, 59, 57, 59, 61, 59, 57, 59, 53, 59, 57, 59, 107, 15, 125, 125, 
				11, 104, 28, 108, 111, 26, 106, 27, 21, 9, 6, 27, 29, 25, 4, 7, 235, 248, 154, 253, 251, 248, 244, 
				238, 251, 238, 148, 227, 145, 209, 197, 201, 207, 222, 220, 208, 205, 207, 208, 220, 203, 147, 222, 
				208, 219, 210, 147, 206, 186, 246, 175, 169, 231, 252, 172, 227, 237, 247, 160, 224, 166, 241, 229, 
				233, 243, 255, 184, 226, 175, 226, 188, 244, 252, 179, 235, 163, 235, 196, 220, 212, 219, 138, 155, 
				140, 130, 157, 133, 140, 145, 208, 216, 213, 223, 215, 133, 214, 200, 195, 193, 205, 201, 158, 134, 
				206, 198, 146, 135, 157, 197, 195, 159, 159, 187, 251, 249, 251, 253, 251, 249, 251, 245, 251, 249, 
				160, 164, 164, 160, 160, 188, 188, 176, 176, 180, 180, 176, 176, 188, 188, 160, 160, 164, 164, 160, 
				160, 92, 92, 80, 80, 84, 110, 110, 110, 102, 102, 102, 102, 110, 110, 110, 110, 118, 118, 118, 118, 
				110, 110, 110, 110, 102, 102, 102, 102, 110, 110, 110, 124, 100, 123, 125, 125, 46, 108, 109, 99, 108, 
				108, 116, 33, 100, 98, 36, 117, 123, 105, 107, 124, 122, 63, 125, 110, 50, 114, 126, 49, 95, 71, 52, 
				120, 11, 24, 3, 42, 15, 1, 76, 3, 13, 23, 64, 4, 30, 23, 5, 11, 30, 91, 15, 16, 10, 23, 92, 25, 27, 
				21, 22, 20, 4, 18, 26, 1, 106, 2, 24, 105, 47, 43, 40, 63, 39, 48, 51, 97, 50, 62, 52, 32, 41, 26, 
				20, 21, 113, 62, 48, 49, 98, 17, 27, 19, 27, 21, 19, 23, 254, 233, 230, 210, 158, 210, 255, 229, 227, 
				150, 145, 147, 241, 206, 208, 205, 232, 232, 249, 252, 208, 220, 206, 196, 194, 199, 217, 222, 216, 
				204, 232, 206, 209, 213, 245, 212, 165, 211, 241, 191, 187, 179, 176, 229, 231, 254, 236, 234, 239, 
				233, 245, 240, 240, 234, 232, 248, 225, 246, 243, 254, 248, 243, 231, 192, 132, 128, 134, 134, 153, 
				129, 204, 185, 155, 147, 133, 162, 137, 131, 129, 223, 218, 184, 153, 151, 144, 144, 136, 221, 133, 
				129, 153, 133, 147, 215, 129, 155, 185, 190, 184, 185, 161, 189, 184, 168, 166, 227, 180, 184, 182, 
				162, 254, 229, 153, 186, 182, 183, 177, 171, 252, 175, 183, 178, 180, 241, 163, 185, 167, 160, 90, 91, 
				71, 91, 90, 74, 72, 13, 86, 90, 80, 68, 28, 7, 20, 20, 8, 8, 12, 12, 8, 8, 4, 4, 83, 81, 83, 85, 83, 
				81, 83, 93, 99, 97, 99, 101, 99, 97, 99, 125, 115, 113, 115, 117, 115, 113, 115, 125, 99, 97, 55, 73, 
				113, 112, 112, 78, 119, 97, 102, 120, 117, 114, 102, 110, 90, 22, 71, 61, 6, 29, 9, 12, 6, 60, 27, 
				80, 27, 71, 13, 22, 20, 92, 12, 89, 31, 95, 10, 28, 30, 26, 20, 81, 5, 18, 7, 6, 35, 36, 38, 105, 7, 
				11, 24, 36, 47, 38, 47, 52, 50, 103, 51, 36, 51, 47, 49, 55, 57, 127, 58, 50, 32, 115, 60, 62, 53, 
				60, 0, 60, 199, 206, 199, 220, 218, 143, 219, 204, 203, 215, 201, 207, 193, 135, 194, 202, 200, 155, 
				212, 214, 221, 212, 134, 157, 230, 219, 213, 145, 217, 199, 209, 199, 235, 255, 225, 230, 224, 175, 
				228, 236, 241, 163, 244, 232, 235, 226, 224, 165, 245, 238, 236, 183, 229, 228, 231, 173, 239, 238, 
				237, 216, 248, 225, 245, 249, 131, 143, 200, 189, 143, 156, 135, 190, 150, 130, 148, 148, 149, 199, 
				133, 131, 142, 158, 138, 217, 189, 144, 146, 137, 155, 157, 133, 148, 161, 158, 128, 157, 234, 173, 
				167, 187, 238, 141, 165, 163, 166, 151, 175, 149, 165, 180, 228, 151, 191, 168, 173, 181, 170, 171, 
				189, 174, 185, 167, 185, 188, 179, 184, 161, 161, 126, 66, 69, 76, 65, 90, 88, 13, 85, 66, 73, 85, 79, 
				73, 67, 5, 92, 84, 74, 25, 82, 80, 95, 86, 18, 29, 16, 101, 94, 94, 71, 102, 126, 106, 107, 98, 90, 
				125, 109, 110, 103
			};
            // Runs over the whole array exactly once. A second pass would undo the change, so this
            // loop must stay in the static constructor.
            for (int index = 0; index < encodedData.Length; index++) {
                // The cast keeps only the low 8 bits of the int result, so only the index modulo
                // 256 matters. For example, index 300 has the same effect as index 44.
                encodedData[index] = (byte)(encodedData[index] ^ index ^ 170);
            }
        }
        #endregion //StringTable
    }
}
