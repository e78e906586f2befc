using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class ExistenceCheckCommand : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter keyParameter;

		public SqliteParameter KeyParameter
		{
			get { return keyParameter; }
			set { keyParameter = value; }
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString497();
		}

		protected override void BindParameters()
		{
			KeyParameter = AddParameter(Localization.StringTable.GetString380(), DbType.Int64);
		}
	}
}
