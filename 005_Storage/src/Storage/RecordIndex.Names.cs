/*
 * The names the session store (Shared.PersistenceBase, RecordStore) uses for the index's members,
 * and the in-memory database the index clones for entries without a directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Common;

namespace Storage
{
	public partial class RecordIndex
	{
		SqliteDatabase prime;

		/// <summary>
		/// Creates the index (<see cref="Create"/>) and keeps <paramref name="prime"/> as its in-memory database.
		/// </summary>
		public static async Task<RecordIndex> CreateAsync(SqliteDatabase file, SqliteDatabase prime, CancellationToken cancellationToken,
			Func<SqliteDatabase, Exception, Task> onError, Func<IConnection.SessionContext> sessionFactory)
		{
			RecordIndex index = await Create(file, prime, cancellationToken, onError, sessionFactory);
			index.prime = prime;
			index.catalog = file;
			return index;
		}

		/// <summary>The databases of a token (<see cref="LoadStore"/>).</summary>
		public Task<HostRegistry> a(string token) => LoadStore(token);

		/// <summary>Whether the token has an in-memory database (<see cref="HasEntries"/>).</summary>
		public Task<bool> f(string token) => HasEntries(token);

		/// <summary>The databases of a token overlapping a range (<see cref="GetEntriesInRange"/>); empty when none.</summary>
		public async Task<List<SqliteDatabase>> GetDatabasesAsync(string token, DateTime start, DateTime end)
		{
			return await GetEntriesInRange(token, start, end) ?? new List<SqliteDatabase>();
		}

		/// <summary>The time the databases of a token cover: from the earliest start to the latest end.</summary>
		public async Task<DateTimeRange> GetRangeAsync(string token)
		{
			HostRegistry connections = await LoadStore(token);
			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				if (hosts.Count == 0)
					return new DateTimeRange(DateTime.MinValue, DateTime.MinValue);
				return new DateTimeRange(hosts.Min(m => m.GetRange().Start), hosts.Max(m => m.GetRange().End));
			}
		}

		/// <summary>The in-memory database shared by the sessions that are not kept.</summary>
		public SqliteDatabase e() => prime;

		/// <summary>The tokens (session ids) the index has databases for.</summary>
		public async Task<string[]> GetTokensAsync()
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
				return Stores.Keys.ToArray();
		}

		/// <summary>The catalogue database the index was loaded from (its file records).</summary>
		SqliteDatabase catalog;

		/// <summary>Adds a session database file to the catalogue; the database gets the row's id as its version.</summary>
		public async Task AddCatalogEntryAsync(SqliteDatabase database)
		{
			if (catalog is null)
				return;
			long id = await catalog.RunWriteAsync(async (Microsoft.Data.Sqlite.SqliteConnection db) =>
			{
				using (var command = db.CreateCommand())
				{
					command.CommandText = Localization.StringTable.GetString813();
					command.Parameters.AddWithValue(Localization.StringTable.GetString819(), database.GetName());
					command.Parameters.AddWithValue(Localization.StringTable.GetString820(), database.GetScope());
					command.Parameters.AddWithValue(Localization.StringTable.GetString767(), Seldevel.Utils.DateTimeExtensions.ToUnixTime(database.GetRange().Start));
					command.Parameters.AddWithValue(Localization.StringTable.GetString768(), Seldevel.Utils.DateTimeExtensions.ToUnixTime(database.GetRange().End));
					command.Parameters.AddWithValue(Localization.StringTable.GetText14(), database.GetSource());
					command.Parameters.AddWithValue(Localization.StringTable.GetString798(), database.GetSize());
					command.ExecuteNonQuery();
				}
				return Commands.SqliteConnectionExtensions.GetLastInsertRowIdAsInt64(db);
			});
			database.SetVersion(id);
		}

		/// <summary>Removes a session's rows from the catalogue.</summary>
		public async Task RemoveCatalogEntryAsync(string token)
		{
			if (catalog is null)
				return;
			await catalog.RunWriteAsync((Microsoft.Data.Sqlite.SqliteConnection db) =>
			{
				using (var command = db.CreateCommand())
				{
					command.CommandText = Localization.StringTable.GetString818();
					command.Parameters.AddWithValue(Localization.StringTable.GetText14(), token);
					command.ExecuteNonQuery();
				}
				return Task.CompletedTask;
			});
		}

		/// <summary>Sets the in-memory database the index hands out.</summary>
		public void SetPrime(SqliteDatabase database) => prime = database;
	}
}
