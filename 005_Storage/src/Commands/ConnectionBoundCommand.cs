using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class ConnectionBoundCommand : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter nameParameter;

		public SqliteParameter NameParameter
		{
			get { return nameParameter; }
			set { nameParameter = value; }
		}

		public SqliteConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override string BuildPrefixSql()
		{
			return Localization.StringTable.GetString499();
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString500();
		}

		protected override void BindParameters()
		{
			NameParameter = AddParameter(Localization.StringTable.GetText14(), DbType.Int64);
		}
	}
}
