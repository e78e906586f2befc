using System.Data.Common;
using Microsoft.Data.Sqlite;

#pragma warning disable 168

namespace Commands
{
	internal class NoOpCommand : global::Storage.StoreBase
	{
		protected override string BuildCommandText()
		{
			return Localization.StringTable.GetString498();
		}

		protected override void BindParameters()
		{
		}
	}
}
