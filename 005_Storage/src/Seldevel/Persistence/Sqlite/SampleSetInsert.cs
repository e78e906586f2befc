using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Seldevel.Persistence.Sqlite
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers=false)]
	public class SampleSetInsert : global::Storage.StoreBase
	{
		private global::Microsoft.Data.Sqlite.SqliteParameter keyParameter;

		public SqliteParameter KeyParameter
		{
			get { return keyParameter; }
			set { keyParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter payloadParameter;

		public SqliteParameter PayloadParameter
		{
			get { return payloadParameter; }
			set { payloadParameter = value; }
		}

		private global::Microsoft.Data.Sqlite.SqliteParameter flagParameter;

		public SqliteParameter FlagParameter
		{
			get { return flagParameter; }
			set { flagParameter = value; }
		}

		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString485();
		}

		protected override void BindParameters()
		{
			KeyParameter = AddParameter(Localization.StringTable.GetString486(), DbType.Int32);
			PayloadParameter = AddParameter(Localization.StringTable.GetString487(), DbType.Int64);
			FlagParameter = AddParameter(Localization.StringTable.GetString488(), DbType.Binary);
		}

		public long GetRowId()
		{
			object result = base.ExecuteScalar();
			var num = result as long?;
			long num2 = num ?? -1L;
			if (num2 < 1)
			{
				throw new global::System.Exception(string.Format(Localization.StringTable.GetString484(), base.GetType().Name, num2.ToString()));
			}
			return num2;
		}
	}
}
