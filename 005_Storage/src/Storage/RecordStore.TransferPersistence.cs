using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cache;
using Localization;
using Microsoft.Data.Sqlite;
using Shared;
using Utils;
using CacheEntries;
using CacheItem = CacheEntries.RouteEntry;
using ConnectionContext = CacheEntries.Profiler;

namespace Storage
{
	public partial class RecordStore : PersistenceBase
	{
		public async Task<IReadOnlyList<CacheItem>> GetCachedItemsAsync(ConnectionContext source, Seldevel.Model.Hosts host, long since, int maxRows)
		{
			var batches = new List<List<CacheItem>>();

			var registry = await this.BuildBatchAsync();

			using (var hosts = await registry.LoadAsync())
			{
				foreach (var database in hosts.GetHosts().OrderByDescending(d2 => d2.GetTimestamp()))
				{
					if (await database.IsUpToRevisionAsync(since))
					{
						var item = await LoadRoutesPagedAsync(source, host, since, maxRows, database);

						if (item.Count > 0)
						{
							batches.Add(item);
						}
					}
				}
			}

			return batches
				.SelectMany(x => x)
				.GroupBy(x => x.GetSampleId())
				.Select(x => x.First())
				.OrderBy(x => x.GetSampleKey())
				.Take(maxRows)
				.ToList()
				;
		}

		public async Task<List<CacheItem>> LoadRoutesPagedAsync(ConnectionContext source, Seldevel.Model.Hosts host, long since, int maxRows, SqliteDatabase database)
		{
			return await database.RunAsync(async connection =>
			{
				var items = new List<CacheItem>();

				using (var command = connection.CreateCommand())
				{
					if (database.IsInMemory())
					{
						command.CommandText = string.Format(StringTable.GetString769(), since, this.GetId(), maxRows);
					}
					else
					{
						command.CommandText = string.Format(StringTable.GetString770(), since, maxRows);
					}

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var resourceId = reader.GetInt64(0);

							var entry = source.GetItemCache().Find(resourceId);

							if (entry == null)
							{
								var resourceType = reader.GetInt32(1);

								entry = new CacheItem();

								entry.SetLoaded(false);

								entry.SetId(resourceId);
								entry.SetType(resourceType);

								if (!reader.IsDBNull(2))
								{
									//一度でも失敗していたら、失敗回数を記録する

									entry.SetFailureCount(reader.GetInt64(2));

									source.GetItemCache().AddFailed(entry);
								}
								else
								{
									source.GetItemCache().Add(entry);

									await SaveRouteAsync(connection, entry);
								}
							}

							items.Add(entry);
						}
					}

					foreach (var item in items.Where(d2 => d2.HasNoHosts()))
					{
						command.CommandText = string.Format(StringTable.GetString771(), item.GetId());

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								await ReadRouteHostsAsync(reader, host, item);
							}
						}

						item.SetLoaded(true);
					}
				}

				return items;
			});
		}

		public async Task<List<CacheItem>> LoadRoutesAsync(ConnectionContext source, Seldevel.Model.Hosts host, int maxRows)
		{
			var registry = await BuildBatchAsync();

			using (var hosts = await registry.LoadAsync())
			{
				return await hosts.GetTargetHost().RunAsync(async connection =>
				{
					var one = new List<CacheItem>();

					using (var cmd = connection.CreateCommand())
					{
						if (hosts.GetTargetHost().IsInMemory())
						{
							cmd.CommandText = string.Format(StringTable.GetString772(), GetId(), maxRows);
						}
						else
						{
							cmd.CommandText = string.Format(StringTable.GetString773(), maxRows);
						}

						using (var reader = await cmd.ExecuteReaderAsync())
						{
							while (reader.Read())
							{
								var resourceId = reader.GetInt64(0);

								var entry = source.GetItemCache().Find(resourceId);

								if (entry == null)
								{
									var resourceType = reader.GetInt32(1);

									entry = new CacheItem();

									entry.SetLoaded(false);

									entry.SetId(resourceId);
									entry.SetType(resourceType);

									if (!reader.IsDBNull(2))
									{
										//一度でも失敗していたら、失敗回数を記録する

										entry.SetFailureCount(reader.GetInt64(2));

										source.GetItemCache().AddFailed(entry);
									}
									else
									{
										source.GetItemCache().Add(entry);

										await SaveRouteAsync(connection, entry);
									}
								}

								one.Add(entry);
							}
						}

						foreach (var item in one)
						{
							cmd.CommandText = string.Format(StringTable.GetString602(), item.GetId());

							using (var reader = await cmd.ExecuteReaderAsync())
							{
								while (reader.Read())
								{
									await ReadRouteHostsAsync(reader, host, item);
								}
							}

							item.SetLoaded(true);
						}
					}

					return one;
				});
			}
		}
	}
}
