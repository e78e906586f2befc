using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Utils;

namespace Storage
{

	/// <summary>
	/// Keeps the known databases for each source token, ordered by the start of their time range.
	/// </summary>
	public partial class RecordIndex : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RecordIndex" /> class.
		/// </summary>
		public RecordIndex()
		{
		}

		protected CancellationToken StopToken;
		protected Func<SqliteDatabase, Exception, Task> OnError;
		protected Func<IConnection.SessionContext> SessionFactory;
		protected readonly Dictionary<string, HostRegistry> Stores = new Dictionary<string, HostRegistry>();
		protected A.AsyncGate Gate = new A.AsyncGate(StringTable.GetText7());
		readonly ManualResetEvent _dbDeleteSemaphore = new ManualResetEvent(initialState: true);
		readonly List<SqliteConnection> _idleConnections = new List<SqliteConnection>();

		/// <summary>
		/// Creates a new <see cref="RecordIndex" /> and fills it with the entries stored in the specified database.
		/// </summary>
		/// <param name="file">The database holding the stored entries.</param>
		/// <param name="prime">The database cloned for entries without a directory.</param>
		/// <param name="cancellationToken">A cancellation notifier.</param>
		/// <param name="onError">An action to perform when a database reports a failure.</param>
		/// <param name="sessionFactory">Creates session contexts.</param>
		/// <returns>A new instance of the <see cref="RecordIndex" /> class.</returns>
		public static async Task<RecordIndex> Create(SqliteDatabase file, SqliteDatabase prime, CancellationToken cancellationToken,
			Func<SqliteDatabase, Exception, Task> onError, Func<IConnection.SessionContext> sessionFactory)
		{
			var index = new RecordIndex
			{
				StopToken = cancellationToken,
				OnError = onError,
				SessionFactory = sessionFactory
			};
			await index.SyncEntries(file, prime);
			return index;
		}

		public Task<IDisposable> AcquireGate()
		{
			return Gate.EnterAsync(default(TimeSpan));
		}

		async Task CloseAllAsync()
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
			{
				foreach (HostRegistry connections in Stores.Values.ToList())
				{
					using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
					{
						foreach (SqliteDatabase file in hosts.GetHosts())
						{
							using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
								handle.Close2(false);
						}
					}
				}
			}
			_dbDeleteSemaphore.WaitOne();
		}

		/// <summary>
		/// Closes all databases in the background.
		/// </summary>
		public void Dispose()
		{
			Task.Run(async () => await CloseAllAsync());
		}

		/// <summary>
		/// Gets the databases known for the specified token.
		/// </summary>
		/// <param name="token">The source token.</param>
		public virtual async Task<HostRegistry> LoadStore(string token)
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
			{
				HostRegistry connections;
				if (!Stores.TryGetValue(token, out connections))
					return new HostRegistry();
				return connections;
			}
		}

		async Task<SqliteDatabase> UpdateSelectionAsync(SqliteDatabase file)
		{
			if (file == null)
				return null;
			HostRegistry connections = await LoadStore(file.GetSource());
			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				if (hosts == null)
					return file;

				hosts.SetSelectedHost(Cache.Sequence.LatestBy(hosts, m => m.GetRange().Start));
				return hosts.GetSelectedHost();
			}
		}

		/// <summary>
		/// Gets the selected database for the specified token.
		/// </summary>
		/// <param name="token">The source token.</param>
		/// <returns>The selected database, or <c>null</c> if the token has no databases.</returns>
		public async Task<SqliteDatabase> GetLatestEntry(string token)
		{
			HostRegistry connections = await LoadStore(token);
			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				if (hosts.Count == 0)
					return null;

				if (hosts.GetSelectedHost() == null)
					throw new Exception(StringTable.GetText340());

				return hosts.GetSelectedHost();
			}
		}

		/// <summary>
		/// Gets the databases for the specified token whose time range overlaps the specified range.
		/// </summary>
		/// <param name="token">The source token.</param>
		/// <param name="start">The start time of the <see cref="DateTimeRange" />.</param>
		/// <param name="end">The end time of the <see cref="DateTimeRange" />.</param>
		/// <returns>The overlapping databases, or <c>null</c> if there are none.</returns>
		public async Task<List<SqliteDatabase>> GetEntriesInRange(string token, DateTime start, DateTime end)
		{
			DateTime utcNow = Utils.Clock.UtcNow;
			HostRegistry connections = await LoadStore(token);
			List<SqliteDatabase> files = new List<SqliteDatabase>();
			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				foreach (SqliteDatabase fileInfo in hosts)
				{
					bool interval = !(start > fileInfo.GetRange().End) && !(fileInfo.GetRange().Start > end);
					if (interval)
						files.Add(fileInfo);
				}

				if (!files.Any())
					return null;
			}

			foreach (SqliteDatabase file in files)
			{
				using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
					handle.SetTimestamp(utcNow);
			}

			return files;
		}

		/// <summary>
		/// Gets the database with exactly the specified <see cref="DateTimeRange" /> for the specified token.
		/// </summary>
		/// <param name="token">The source token.</param>
		/// <param name="start">The start time of the <see cref="DateTimeRange" />.</param>
		/// <param name="end">The end time of the <see cref="DateTimeRange" />.</param>
		/// <returns>A <see cref="SqliteDatabase" /> that matches the specified range, if one exists.</returns>
		public async Task<SqliteDatabase> FindEntryInRange(string token, DateTime start, DateTime end)
		{
			DateTime utcNow = Utils.Clock.UtcNow;
			HostRegistry connections = await LoadStore(token);
			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				SqliteDatabase file = hosts.FirstOrDefault(m => m.GetRange().Start == start && m.GetRange().End == end);
				if (file == null)
					return null;

				using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
				{
					handle.SetTimestamp(utcNow);
					return file;
				}
			}
		}

		/// <summary>
		/// Adds the specified database to the databases of the specified token, ordered by the start of its time range.
		/// </summary>
		/// <param name="file">The database to add.</param>
		/// <param name="token">The source token.</param>
		public virtual async Task SaveEntry(SqliteDatabase file, string token)
		{
			if (file.releaseConnection == null)
				file.releaseConnection += ReleaseConnection;

			HostRegistry connections;
			using (await Gate.EnterAsync(default(TimeSpan)))
			{
				if (!Stores.TryGetValue(token, out connections) || connections == null)
				{
					HostRegistry registry = new HostRegistry();
					Stores[token] = registry;
					connections = registry;
				}
			}

			DateTimeRange range;
			using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
				range = handle.GetRange();

			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				if (hosts.Any(x => x.GetFilePath().Equals(file.GetFilePath())))
					return;

				file.ErrorOccurred += async (Exception e) => await OnError(file, e);
				file.StateChanged += async () => await RemoveEntry(file);

				if (hosts.Any())
				{
					SqliteDatabase previous = hosts.LastOrDefault(m => m.GetRange().Start < range.Start);
					if (previous == null)
						hosts.Insert(0, file);
					else
					{
						int num = hosts.IndexOf(previous);
						if (num != hosts.Count - 1)
							hosts.Insert(num + 1, file);
						else
							hosts.Add(file);
					}
				}
				else
					hosts.Add(file);

				hosts.SetSelectedHost(await UpdateSelectionAsync(Cache.Sequence.LatestBy(hosts, m => m.GetRange().Start)));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the specified token has any in-memory database.
		/// </summary>
		/// <param name="token">The source token.</param>
		/// <returns>
		///   <c>true</c> if the token has an in-memory database; otherwise <c>false</c>.
		/// </returns>
		public async Task<bool> HasEntries(string token)
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
			{
				HostRegistry connections;
				if (!Stores.TryGetValue(token, out connections))
					return false;

				using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
					return hosts != null && hosts.Any(m => m.IsInMemory());
			}
		}

		void ReleaseConnection(SqliteConnection connection)
		{
			if (connection == null || connection.State == ConnectionState.Closed || connection.State == ConnectionState.Broken)
				return;

			lock (_idleConnections)
			{
				_idleConnections.Add(connection);
				_dbDeleteSemaphore.Reset();
			}

			Task.Run(() =>
			{
				try
				{
					connection.Close();
				}
				finally
				{
					lock (_idleConnections)
					{
						_idleConnections.Remove(connection);
						if (_idleConnections.Count == 0)
							_dbDeleteSemaphore.Set();
					}
				}

				connection.Dispose();
			});
		}

		/// <summary>
		/// Forgets all databases of the specified token.
		/// </summary>
		/// <param name="token">The source token.</param>
		public async Task RemoveStore(string token)
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
				Stores.Remove(token);
		}

		/// <summary>
		/// Removes the in-memory databases of all tokens.
		/// </summary>
		public async Task ClearAll()
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
				foreach (HostRegistry connections in Stores.Values)
					using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
						hosts.RemoveWhere(m => m.IsInMemory());
		}

		/// <summary>
		/// Removes the in-memory databases of the specified token and updates its selected database.
		/// </summary>
		/// <param name="token">The source token.</param>
		public async Task ReplaceEntries(string token)
		{
			HostRegistry connections = await LoadStore(token);
			if (connections == null)
				return;

			using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
			{
				hosts.RemoveWhere(m => m.IsInMemory());
				hosts.SetSelectedHost(await UpdateSelectionAsync(Cache.Sequence.LatestBy(hosts, m => m.GetRange().Start)));
			}
		}

		async Task RemoveEntry(SqliteDatabase file)
		{
			HostRegistry connections = await LoadStore(file.GetSource());
			if (connections != null)
			{
				using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
				{
					hosts.Remove(file);
					hosts.SetSelectedHost(await UpdateSelectionAsync(Cache.Sequence.LatestBy(hosts, m => m.GetRange().Start)));
				}
			}

			using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
				handle.Close2(false);
		}

		/// <summary>
		/// Loads the entries stored in the specified database and adds those whose files still exist.
		/// </summary>
		/// <param name="file">The database holding the stored entries.</param>
		/// <param name="prime">The database cloned for entries without a directory.</param>
		protected virtual async Task SyncEntries(SqliteDatabase file, SqliteDatabase prime)
		{
			using (await Gate.EnterAsync(default(TimeSpan)))
			{
				Dictionary<long, long> storedSizes = new Dictionary<long, long>();
				using (SqliteDatabase.ScopedHandle scope = await file.EnterScope())
				{
					await scope.RunAsync(async (SqliteConnection connection) =>
					{
						using (SqliteCommand command = connection.CreateCommand())
						{
							command.CommandText = StringTable.GetString673();
							using (SqliteDataReader idReader = await command.ExecuteReaderAsync(StopToken))
							{
								while (idReader.Read())
								{
									long? value = Cache.ValueConverter.ConvertTo<long?>(idReader.GetValue(1), null);
									if (value.HasValue)
										storedSizes.Add(idReader.GetInt64(0), value.Value);
								}
							}
						}
					});

					using (FileRecord record = await scope.LoadAsync<FileRecord>(false))
					using (IRecordReader reader = record.GetReader())
					{
						while (reader.Read())
						{
							string fileName = reader.GetString(1);
							string relativeDir = reader.GetString(2);
							bool inMemory = relativeDir.Length == 0;
							string filePath = Path.Combine(AppPaths.Root, StringTable.GetText2(), relativeDir, fileName);
							DateTime end = DateTimeExtensions.FromUnixTime(reader.GetInt64(4));
							DateTime start = DateTimeExtensions.FromUnixTime(reader.GetInt64(3));
							string source = reader.GetString(5);
							long id = reader.GetInt64(0);
							long size = reader.GetInt64(6);
							if ((inMemory && prime == null) || (!inMemory && !File.Exists(filePath)))
								continue;

							SqliteDatabase file2;
							if (inMemory)
								file2 = prime.Clone(prime);
							else
								file2 = await SqliteDatabase.OpenAsync(fileName, relativeDir, false, ReadMode.Default, source);

							file2.releaseConnection += ReleaseConnection;
							using (SqliteDatabase.ScopedHandle handle = await file2.EnterScopeAsync())
							{
								handle.SetEndedAt(end);
								handle.SetStartedAt(start);
								file2.SetVersion(id);
								file2.SetSource(source);
								file2.SetSize(size);
								long storedSize;
								if (storedSizes.TryGetValue(id, out storedSize))
									file2.SetReadOnly(storedSize == size);
							}

							await SaveEntry(file2, file2.GetSource());
						}
					}
				}
			}
			ScheduleSweep();
		}

		protected void ScheduleSweep()
		{
			Task.Factory.StartNew(RemoveIdleConnectionsAsync, TaskCreationOptions.LongRunning, StopToken);
		}

		async Task RemoveIdleConnectionsAsync(object state)
		{
			while (!StopToken.IsCancellationRequested)
			{
				await Task.Delay(TimeSpan.FromSeconds(30), StopToken);
				DateTime now = Utils.Clock.UtcNow - TimeSpan.FromMinutes(1);
				List<SqliteDatabase> candidates = new List<SqliteDatabase>();
				string[] tokens;
				using (await Gate.EnterAsync(default(TimeSpan)))
					tokens = Stores.Keys.ToArray();

				foreach (string key in tokens)
				{
					HostRegistry connections = await LoadStore(key);
					using (HostRegistry.HostCollection hosts = await connections.LoadAsync())
						candidates.AddRange(hosts.Where(m => m.HasConnection()));
				}

				foreach (SqliteDatabase file in candidates)
				{
					using (SqliteDatabase.ScopedHandle handle = await file.EnterScopeAsync())
					{
						if (handle.GetTimestamp() < now && !file.IsInMemory() && !file.IsDefaultScope())
							handle.Close2(false);
					}
				}
			}
		}
	}
}
