using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class PageInsertCommand : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter firstParameter;

		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter secondParameter;

		public SqliteParameter SecondParameter
		{
			get { return secondParameter; }
			set { secondParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter thirdParameter;

		public SqliteParameter ThirdParameter
		{
			get { return thirdParameter; }
			set { thirdParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter fourthParameter;

		public SqliteParameter FourthParameter
		{
			get { return fourthParameter; }
			set { fourthParameter = value; }
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString492();
		}

		protected override string BuildPrefixSql()
		{
			return Localization.StringTable.GetString493();
		}

		protected override void BindParameters()
		{
			FirstParameter = AddParameter(Localization.StringTable.GetString491(), DbType.Int64);
			SecondParameter = AddParameter(Localization.StringTable.GetString494(), DbType.Int64);
			ThirdParameter = AddParameter(Localization.StringTable.GetString495(), DbType.Int64);
			FourthParameter = AddParameter(Localization.StringTable.GetString496(), DbType.Int32);
		}
	}
}
