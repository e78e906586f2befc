namespace Native
{
	internal class StringTable
	{
		static StringTable()
		{
			decodedStrings = new string[14];
			encodedBytes = new byte[]
			{
				194,
				202,
				198,
				205,
				194,
				202,
				215,
				157,
				223,
				131,
				197,
				211,
				212,
				200,
				214,
				133,
				217,
				212,
				220,
				220,
				158,
				196,
				141,
				192,
				146,
				215,
				223,
				220,
				215,
				222,
				218,
				149,
				241,
				185,
				245,
				202,
				200,
				199,
				227,
				254,
				246,
				208,
				244,
				224,
				244,
				243,
				205,
				235,
				252,
				244,
				202,
				252,
				237,
				240,
				240,
				232,
				230,
				250,
				255,
				255,
				213,
				209,
				220,
				250,
				153,
				159,
				187,
				157,
				143,
				157,
				152,
				164,
				140,
				133,
				143,
				179,
				131,
				148,
				139,
				137,
				143,
				143,
				145,
				150,
				144,
				223,
				142,
				152,
				134,
				134,
				130,
				159,
				147,
				147,
				212,
				147,
				171,
				167,
				187,
				172,
				238,
				169,
				163,
				191,
				226,
				177,
				165,
				178,
				169,
				171,
				178,
				160,
				190,
				150,
				185,
				178,
				187,
				255,
				175,
				168,
				160,
				182,
				240,
				168,
				185,
				162,
				243,
				163,
				79,
				11,
				77,
				71,
				90,
				74,
				94,
				72,
				70,
				3,
				65,
				1,
				80,
				70,
				72,
				76,
				94,
				27,
				80,
				86,
				77,
				75,
				82,
				92,
				95,
				86,
				16,
				94,
				68,
				23,
				125,
				101,
				36,
				94,
				102,
				108,
				118,
				127,
				105,
				110,
				118,
				102,
				100,
				33,
				98,
				102,
				112,
				100,
				58,
				121,
				109,
				127,
				120,
				122,
				110,
				61,
				116,
				97,
				127,
				124,
				54,
				127,
				123,
				102,
				30,
				75,
				9,
				13,
				10,
				29,
				9,
				30,
				17,
				67,
				53,
				15,
				3,
				31,
				20,
				0,
				25,
				15,
				29,
				29,
				94,
				27,
				29,
				9,
				19,
				83,
				18,
				4,
				16,
				17,
				17,
				7,
				106,
				45,
				58,
				38,
				35,
				111,
				36,
				34,
				49,
				55,
				96,
				32,
				34,
				35,
				54,
				32,
				41,
				40,
				16,
				17,
				59,
				51,
				42,
				56,
				38,
				58,
				51,
				48,
				24,
				50,
				33,
				48,
				207,
				197,
				204,
				217,
				193,
				198,
				194,
				217,
				240,
				198,
				211,
				206,
				211,
				213,
				199,
				192,
				154,
				213,
				215,
				205,
				158,
				217,
				211,
				200,
				220,
				215,
				144,
				139,
				150,
				244,
				219,
				192,
				230,
				239,
				168,
				231,
				225,
				251,
				172,
				235,
				235,
				237,
				228,
				161,
				244,
				226,
				247,
				234,
				239,
				233,
				251,
				252,
				190,
				251,
				245,
				239,
				247,
				240,
				228,
				254,
				228,
				238,
				174,
				181,
				169,
				132,
				157,
				133,
				138,
				207,
				130,
				130,
				150,
				195,
				134,
				136,
				136,
				131,
				196,
				151,
				159,
				136,
				151,
				140,
				140,
				156,
				153,
				221,
				148,
				154,
				156,
				148,
				204,
				215
			};
			for (int i = 0; i < encodedBytes.Length; i++)
			{
				encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 170);
			}
		}

		private static string Decode(int index, int offset, int length)
		{
			var text = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, length);
			decodedStrings[index] = text;
			return text;
		}

		public static string GetString0()
		{
			return decodedStrings[0] ?? Decode(0, 0, 6);
		}


		public static string GetString1()
		{
			return decodedStrings[1] ?? Decode(1, 6, 29);
		}

		public static string GetString2()
		{
			return decodedStrings[2] ?? Decode(2, 35, 25);
		}

		public static string GetString3()
		{
			return decodedStrings[3] ?? Decode(3, 60, 53);
		}

		public static string GetString4()
		{
			return decodedStrings[4] ?? Decode(4, 113, 48);
		}

		public static string GetString5()
		{
			return decodedStrings[5] ?? Decode(5, 161, 41);
		}

		public static string GetString6()
		{
			return decodedStrings[6] ?? Decode(6, 202, 40);
		}

		public static string GetString7()
		{
			return decodedStrings[7] ?? Decode(7, 242, 1);
		}

		public static string GetString8()
		{
			return decodedStrings[8] ?? Decode(8, 243, 13);
		}

		public static string GetString9()
		{
			return decodedStrings[9] ?? Decode(9, 256, 8);
		}

		public static string GetString10()
		{
			return decodedStrings[10] ?? Decode(10, 264, 21);
		}

		public static string GetString11()
		{
			return decodedStrings[11] ?? Decode(11, 285, 0);
		}

		public static string GetString12()
		{
			return decodedStrings[12] ?? Decode(12, 285, 35);
		}

		public static string GetString13()
		{
			return decodedStrings[13] ?? Decode(13, 320, 30);
		}

		internal static byte[] encodedBytes;

		internal static string[] decodedStrings;
	}
}
