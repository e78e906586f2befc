using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class ConnectionBoundQuery : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter idParameter;

		public SqliteParameter IdParameter
		{
			get { return idParameter; }
			set { idParameter = value; }
		}

		public SqliteConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override string BuildPrefixSql()
		{
			return Localization.StringTable.GetString501();
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString502();
		}

		protected override void BindParameters()
		{
			IdParameter = AddParameter(Localization.StringTable.GetText14(), DbType.Int64);
		}
	}
}
