using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Seldevel.Persistence.Sqlite
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers=false)]
	public class SampleSetWithIdInsert : global::Commands.ScalarCommand
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter idParameter;

		public SqliteParameter IdParameter
		{
			get { return idParameter; }
			set { idParameter = value; }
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

		private global::Microsoft.Data.Sqlite.SqliteParameter createdParameter;

		public SqliteParameter CreatedParameter
		{
			get { return createdParameter; }
			set { createdParameter = value; }
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString759();
		}

		protected override void BindParameters()
		{
			IdParameter = AddParameter(Localization.StringTable.GetText303(), DbType.Int64);
			NameParameter = AddParameter(Localization.StringTable.GetString486(), DbType.Int32);
			ValueParameter = AddParameter(Localization.StringTable.GetString487(), DbType.Int64);
			CreatedParameter = AddParameter(Localization.StringTable.GetString488(), DbType.Binary);
		}

		public override int ReadInt32()
		{
			var num = ExecuteNonQuery();
			if (num < 1)
			{
				throw new global::System.Exception(string.Format(Localization.StringTable.GetString484(), base.GetType().Name, num.ToString()));
			}
			return global::Commands.SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
		}
	}
}
