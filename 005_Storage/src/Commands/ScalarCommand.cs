using System;
using System.Data.Common;

#pragma warning disable 168

namespace Commands
{
	public abstract class ScalarCommand : global::Storage.StoreBase
	{
		public virtual int ReadInt32()
		{
			var num = this.ExecuteNonQuery();
			if (num < 1)
			{
				throw new global::System.Exception(string.Format(Localization.StringTable.GetString484(), base.GetType().Name, num.ToString()));
			}
			return global::Commands.SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
		}

		public long ReadInt64()
		{
			var num = this.ExecuteNonQuery();
			if (num < 1)
			{
				throw new global::System.Exception(string.Format(Localization.StringTable.GetString484(), base.GetType().Name, num.ToString()));
			}
			return global::Commands.SqliteConnectionExtensions.GetLastInsertRowIdAsInt64(connection);
		}

		protected ScalarCommand()
		{
		}
	}
}
