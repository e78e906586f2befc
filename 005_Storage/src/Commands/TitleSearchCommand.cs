using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class TitleSearchCommand : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter titleParameter;

		public SqliteParameter TitleParameter
		{
			get { return titleParameter; }
			set { titleParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter bodyParameter;

		public SqliteParameter BodyParameter
		{
			get { return bodyParameter; }
			set { bodyParameter = value; }
		}

		protected override string BuildPrefixSql()
		{
			return Localization.StringTable.GetString489();
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString490();
		}

		protected override void BindParameters()
		{
			TitleParameter = AddParameter(Localization.StringTable.GetString491(), DbType.Int64);
			BodyParameter = AddParameter(Localization.StringTable.GetText368(), DbType.Int64);
		}

		public override global::Storage.IRecordReader Prepare()
		{
			if (hasPrefixSql)
			{
				command.CommandText = BuildPrefixSql();
			}
			return base.Prepare();
		}
	}
}
