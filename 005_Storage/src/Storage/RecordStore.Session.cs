/*
 * RecordStore: the helpers its other parts call (reading and caching sample sets and routes, the
 * session's databases), and opening, creating, describing and deleting a stored session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
using CacheItem = CacheEntries.RouteEntry;
using ConnectionContext = CacheEntries.Profiler;
using Sample = CacheEntries.Sample;

namespace Storage
{
	public partial class RecordStore
	{
		/// <summary>Opens a stored session the index has databases for; null when it has none.</summary>
		public static async Task<RecordStore> LoadAsync(RecordIndex index, string sessionId)
		{
			var store = new RecordStore();
			store.connection = index;
			store.hostContext = index;
			store.SetLocation(sessionId);
			var registry = await index.a(sessionId);
			using (var hosts = await registry.LoadAsync())
			{
				if (hosts.Count == 0)
					return null;
			}
			await store.ReloadAsync();
			return store;
		}

		/// <summary>Creates a session: its database (a file when kept, the shared in-memory one otherwise) and its row.</summary>
		public static async Task<RecordStore> CreateAsync(RecordIndex index, SqliteDatabase memory, string sessionId, string target, CollectorMode mode, bool pinned)
		{
			var store = new RecordStore();
			store.connection = index;
			store.hostContext = index;
			store.SetLocation(sessionId);
			store.SetHostName(target);
			store.SetMode(mode);
			store.SetEnabled(pinned);
			store.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
			store.SetId(Utils.Clock.UtcNow.Ticks);
			await store.SaveStateAsync();
			return store;
		}

		/// <summary>Reads the session's row back from its database.</summary>
		public async Task ReloadAsync()
		{
			var registry = await BuildBatchAsync();
			using (var hosts = await registry.LoadAsync())
			{
				await hosts.GetTargetHost().RunAsync(async db =>
				{
					using (var command = db.CreateCommand())
					{
						command.CommandText = StringTable.GetString815();
						command.Parameters.AddWithValue(StringTable.GetText14(), GetLocation());
						using (var reader = await command.ExecuteReaderAsync())
						{
							if (reader.Read())
							{
								SetMode((CollectorMode)Cache.DataReaderValue.A<int>(reader, 0, 0));
								SetPersistenceMode((SessionPersistenceMode)Cache.DataReaderValue.A<int>(reader, 1, 0));
								SetDnsMode((DynamicDnsMode)Cache.DataReaderValue.A<int>(reader, 2, 0));
								SetEnabled(Cache.DataReaderValue.A<int>(reader, 3, 0) != 0);
								SetHostName(Cache.DataReaderValue.A<string>(reader, 4, null));
								SetId(Cache.DataReaderValue.A<long>(reader, 5, 0L));
								SetTag(Cache.DataReaderValue.A<string>(reader, 6, null));
								SetConnectionStatus(Cache.DataReaderValue.A<string>(reader, 7, null));
								SetLastSyncTicks(Cache.DataReaderValue.A<long>(reader, 8, 0L));
								SetNextSyncTicks(Cache.DataReaderValue.A<long>(reader, 9, 0L));
							}
						}
					}
				});
			}
		}

		/// <summary>Writes the session's row (and its optional columns).</summary>
		public Task Save() => SaveStateAsync();

		/// <summary>The session's ids, target, title, sample range and count, and its file.</summary>
		public async Task<SessionInfo> GetInfoAsync()
		{
			var info = new SessionInfo { SessionID = GetLocation(), DbId = GetId(), Target = GetHostName(), Title = GetConnectionStatus() };
			var registry = await BuildBatchAsync();
			using (var hosts = await registry.LoadAsync())
			{
				var target = hosts.GetTargetHost();
				info.FilePath = target.IsInMemory() || target.IsDefaultScope() ? string.Empty : target.GetFilePath();
				await target.RunAsync(async db =>
				{
					using (var command = db.CreateCommand())
					{
						command.CommandText = target.IsDefaultScope() ? StringTable.GetString817() : StringTable.GetString816();
						command.Parameters.AddWithValue(StringTable.GetString491(), GetId());
						using (var reader = await command.ExecuteReaderAsync())
						{
							if (reader.Read())
							{
								info.FirstSampleTime = Cache.DataReaderValue.A<long>(reader, 0, 0L).FromUnixTime();
								info.LastSampleTime = Cache.DataReaderValue.A<long>(reader, 1, 0L).FromUnixTime();
								info.SampleCount = Cache.DataReaderValue.A<long>(reader, 2, 0L);
							}
						}
					}
				});
			}
			return info;
		}

		/// <summary>The sample sets stored for the session.</summary>
		public async Task<long> CountItems() => (await GetInfoAsync()).SampleCount;

		/// <summary>Deletes the session: its row and routes, its samples, its file and its catalogue entry.</summary>
		public async Task DeleteAsync()
		{
			var registry = await BuildBatchAsync();
			SqliteDatabase target;
			using (var hosts = await registry.LoadAsync())
				target = hosts.GetTargetHost();

			await target.RunWriteAsync(DeleteRowAsync);
			if (target.IsDefaultScope())
			{
				await target.A(GetId());
			}
			else
			{
				string path = target.GetFilePath();
				using (var handle = await target.EnterScopeAsync())
					handle.Close2(true);
				await connection.RemoveCatalogEntryAsync(GetLocation());
				SqliteConnection.ClearAllPools();
				if (System.IO.File.Exists(path))
					System.IO.File.Delete(path);
			}
			await connection.RemoveStore(GetLocation());
			SetId(0L);
		}

		#region helpers of the other parts

		void EnsureConnected()
		{
			if (connection is null)
				throw new InvalidOperationException(StringTable.GetString814());
		}

		/// <summary>Whether the cache already holds a range of the session's samples.</summary>
		bool IsRangeBounded(ConnectionContext index)
		{
			return index.GetSamples().Count > 0 && index.b() <= index.C();
		}

		/// <summary>
		/// The session's databases, with the one to write to selected; a session without one gets it
		/// here: a file of its own when it is kept, the shared in-memory database otherwise.
		/// </summary>
		async Task<HostRegistry> BuildBatchAsync()
		{
			EnsureConnected();
			var registry = await connection.a(GetLocation());
			using (var hosts = await registry.LoadAsync())
			{
				if (hosts.GetTargetHost() is null && hosts.Count > 0)
					hosts.SetTargetHost(hosts.GetSelectedHost() ?? hosts.Last());
				if (hosts.GetTargetHost() is {})
					return registry;
			}

			SqliteDatabase database;
			if (GetPersistenceMode() == SessionPersistenceMode.AdHoc && connection.e() is {})
			{
				database = connection.e().Clone(connection.e());
			}
			else
			{
				database = await SqliteDatabase.OpenAsync(StoreNames.SessionFile, GetLocation(), true, ReadMode.Default, GetLocation());
				await SqliteDatabase3.MigrateAsync(database);
			}
			database.SetSource(GetLocation());
			using (var handle = await database.EnterScopeAsync())
			{
				handle.SetStartedAt(Utils.Clock.UtcNow);
				handle.SetEndedAt(Utils.Clock.UtcNow.AddYears(100));
			}
			if (!database.IsDefaultScope())
				await connection.AddCatalogEntryAsync(database);
			await connection.SaveEntry(database, GetLocation());

			registry = await connection.a(GetLocation());
			using (var hosts = await registry.LoadAsync())
				hosts.SetTargetHost(database);
			return registry;
		}

		void ValidateRouteExists(CacheItem route, string message)
		{
			if (route is null || route.GetId() <= 0L)
				throw new Exception(message);
		}

		/// <summary>Keeps a route read from the database in this database's routes (when it isn't there yet).</summary>
		Task SaveRouteAsync(SqliteConnection db, CacheItem route)
		{
			using (var command = db.CreateCommand())
			{
				command.CommandText = StringTable.GetString811();
				command.Parameters.AddWithValue(StringTable.GetString800(), route.GetId());
				command.Parameters.AddWithValue(StringTable.GetString801(), route.Kind);
				command.Parameters.AddWithValue(StringTable.GetString491(), GetId());
				command.ExecuteNonQuery();
			}
			return Task.CompletedTask;
		}

		/// <summary>Reads one row of a route's hops (hop number, host id) into the route.</summary>
		Task ReadRouteHostsAsync(IDataRecord reader, Hosts hosts, CacheItem route)
		{
			ushort hop = (ushort)reader.GetInt32(0);
			int hostId = reader.GetInt32(1);
			var host = hosts.GetHostByHostID(hostId);
			if (host != null)
				route.C()[hop] = host;
			return Task.CompletedTask;
		}

		/// <summary>Reads a route and its hops from the database and adds it to the cache.</summary>
		async Task<CacheItem> LoadRouteFromConnectionAsync(ConnectionContext index, Hosts hosts, long routeId, SqliteConnection db)
		{
			CacheItem route = null;
			using (var command = db.CreateCommand())
			{
				command.CommandText = StringTable.GetString812();
				command.Parameters.AddWithValue(StringTable.GetString800(), routeId);
				using (var reader = await command.ExecuteReaderAsync())
				{
					if (reader.Read())
					{
						route = new CacheItem();
						route.SetId(reader.GetInt64(0));
						route.SetType(reader.GetInt32(1));
						if (!reader.IsDBNull(2))
							route.SetFailureCount(reader.GetInt64(2));
					}
				}
				if (route is null)
					return null;

				command.Parameters.Clear();
				command.CommandText = string.Format(StringTable.GetString602(), routeId);
				using (var reader = await command.ExecuteReaderAsync())
				{
					while (reader.Read())
						await ReadRouteHostsAsync(reader, hosts, route);
				}
			}
			route.SetLoaded(true);
			index.c().Add(route);
			return route;
		}

		/// <summary>Turns rows of sample sets (id, time, values, route) into samples of their routes.</summary>
		async Task<List<Sample>> ReadSampleSetsAsync(SqliteConnection db, IDataReader reader, ConnectionContext criteria, Hosts hosts, int limit)
		{
			var samples = new List<Sample>();
			while ((limit < 0 || samples.Count < limit) && reader.Read())
			{
				long routeId = reader.GetInt64(3);
				CacheItem route = criteria.c().FindById(routeId) ?? await LoadRouteFromConnectionAsync(criteria, hosts, routeId, db);
				if (route is null)
					continue;

				var sample = new Sample(route);
				sample.a(reader.GetInt64(0));
				sample.A(reader.GetInt64(1).FromUnixTime());
				var data = (byte[])reader.GetValue(2);
				var values = new float[data.Length / 4];
				Buffer.BlockCopy(data, 0, values, 0, values.Length * 4);
				int i = 0;
				foreach (var hop in route.C())
				{
					if (i >= values.Length)
						break;
					sample.e()[hop.Key] = values[i++];
				}
				samples.Add(sample);
			}
			return samples;
		}

		/// <summary>
		/// Reads the session's sample sets between two times from each of its databases, oldest first
		/// (newest first when <paramref name="direction"/> is 2), skipping <paramref name="offset"/> and
		/// taking at most <paramref name="limit"/> (all when 0 or less).
		/// </summary>
		async Task<List<Sample>> QuerySampleSetsAsync(ConnectionContext index, Hosts hosts, DateTime start, DateTime end, int limit, int direction, int offset, bool onlyMissing, CancellationToken token)
		{
			var samples = new List<Sample>();
			foreach (var database in await connection.GetDatabasesAsync(GetLocation(), start, end))
			{
				token.ThrowIfCancellationRequested();
				var read = await database.RunAsync(async db =>
				{
					using (var command = db.CreateCommand())
					{
						bool newestFirst = direction == 2;
						command.CommandText = database.IsDefaultScope()
							? (newestFirst ? StringTable.GetString808() : StringTable.GetString806())
							: (newestFirst ? StringTable.GetString807() : StringTable.GetString805());
						command.Parameters.AddWithValue(StringTable.GetString491(), GetId());
						command.Parameters.AddWithValue(StringTable.GetString767(), start.ToUnixTime());
						command.Parameters.AddWithValue(StringTable.GetString768(), end.ToUnixTime());
						command.Parameters.AddWithValue(StringTable.GetString809(), limit > 0 ? limit : -1);
						command.Parameters.AddWithValue(StringTable.GetString810(), offset > 0 ? offset : 0);
						using (var reader = await command.ExecuteReaderAsync(token))
							return await ReadSampleSetsAsync(db, reader, index, hosts, -1);
					}
				});
				if (read != null)
					samples.AddRange(read);
			}
			if (onlyMissing)
				samples = samples.Where(x => !index.GetSamples().ContainsKey(x.GetTime())).ToList();
			samples = samples.GroupBy(x => x.GetId()).Select(x => x.First()).OrderBy(x => x.GetTime()).ToList();
			if (limit > 0 && samples.Count > limit)
				samples = direction == 2 ? samples.Skip(samples.Count - limit).ToList() : samples.Take(limit).ToList();
			return samples;
		}

		/// <summary>Puts samples read from the database into the session's cache.</summary>
		Task StoreSamplesAsync(ConnectionContext index, List<Sample> samples)
		{
			index.GetSamples().A(samples);
			return Task.CompletedTask;
		}

		#endregion
	}
}
