using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class ChangeTrackingCommand : global::Storage.StoreBase
	{
		public const int StatusNew = 0;

		public const int StatusActive = 1;

		public const int StatusClosed = 2;

		public const int StatusArchived = 3;

		private global::Microsoft.Data.Sqlite.SqliteParameter keyParameter;

		public SqliteParameter KeyParameter
		{
			get { return keyParameter; }
			set { keyParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter nameParameter;

		public SqliteParameter NameParameter
		{
			get { return nameParameter; }
			set { nameParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter valueParameter;

		public SqliteParameter ValueParameter
		{
			get { return valueParameter; }
			set { valueParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter extraParameter;

		public SqliteParameter ExtraParameter
		{
			get { return extraParameter; }
			set { extraParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter startParameter;

		public SqliteParameter StartParameter
		{
			get { return startParameter; }
			set { startParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter endParameter;

		public SqliteParameter EndParameter
		{
			get { return endParameter; }
			set { endParameter = value; }
		}

		public SqliteConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override string BuildPrefixSql()
		{
			throw new Exception(Localization.StringTable.GetString503());
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString504();
		}

		protected override void BindParameters()
		{
			EndParameter = AddParameter(Localization.StringTable.GetString380(), DbType.Int64);
			KeyParameter = AddParameter(Localization.StringTable.GetString505(), DbType.Int64);
			NameParameter = AddParameter(Localization.StringTable.GetString506(), DbType.Int64);
			ValueParameter = AddParameter(Localization.StringTable.GetString507(), DbType.Int32);
			ExtraParameter = AddParameter(Localization.StringTable.GetString508(), DbType.Int32);
			StartParameter = AddParameter(Localization.StringTable.GetString509(), DbType.Int32);
		}
	}
}
