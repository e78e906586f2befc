using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cache;
using Localization;
using Microsoft.Data.Sqlite;
using Shared;
using CacheEntries;
using Sample = CacheEntries.Sample;
using SampleConstants = CacheEntries.FloatComparer;

namespace Storage
{
    public partial class RecordStore : PersistenceBase
    {
        #region INITIALIZATION

        static RecordStore()
        {
            DefaultRetryDelay = EndCode;
            DefaultTimeout = EventIdOpened;

            var formats = new List<Document>();

            var format = new Document();
            format.SetTitle(StringTable.GetText269());
            format.GetTags().Add(StringTable.GetText49());
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText270());
            format.GetTags().Add(StringTable.GetText271());
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText2());
            format.GetTags().Add(StringTable.GetText272());
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText273());
            format.GetTags().Add(StringTable.GetText274());
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText109());
            format.GetTags().Add(StringTable.GetText48());
            format.GetTags().Add(StringTable.GetText275());
            format.SetEnabled(true);
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText113());
            format.GetTags().Add(StringTable.GetText276());
            format.GetTags().Add(StringTable.GetText64());
            format.SetEnabled(true);
            formats.Add(format);

            format = new Document();
            format.SetTitle(StringTable.GetText116());
            format.GetTags().Add(StringTable.GetText277());
            format.GetTags().Add(StringTable.GetText278());
            format.SetEnabled(true);
            formats.Add(format);

            ColumnFormats = formats;

            GroupColumns = new Dictionary<string, string[]>
            {
                { StringTable.GetText181(), new[] { StringTable.GetText182(), StringTable.GetText183(), StringTable.GetText184(), StringTable.GetText279(), StringTable.GetText186(), StringTable.GetText187(), StringTable.GetText188(), StringTable.GetText189(), StringTable.GetText190(), StringTable.GetText191(), StringTable.GetText192(), StringTable.GetText193(), StringTable.GetText194(), StringTable.GetText280(), StringTable.GetText195() } },
                { StringTable.GetText273(), new[] { StringTable.GetText182(), StringTable.GetText281(), StringTable.GetText282() } },
                { StringTable.GetText2(), new[] { StringTable.GetText182(), StringTable.GetText283(), StringTable.GetText284(), StringTable.GetText285() } },
                { StringTable.GetText270(), new[] { StringTable.GetText283(), StringTable.GetText286(), StringTable.GetText287() } },
                { StringTable.GetText269(), new[] { StringTable.GetText182(), StringTable.GetText288(), StringTable.GetText289(), StringTable.GetText290(), StringTable.GetText291(), StringTable.GetText292() } },
                { StringTable.GetText293(), new[] { StringTable.GetText110(), StringTable.GetText111(), StringTable.GetText294(), StringTable.GetText295(), StringTable.GetText296(), StringTable.GetText297(), StringTable.GetText298() } },
                { StringTable.GetText219(), new[] { StringTable.GetText110(), StringTable.GetText198(), StringTable.GetText202(), StringTable.GetText203() } },
                { StringTable.GetText109(), new[] { StringTable.GetText110(), StringTable.GetText111(), StringTable.GetText112() } },
                { StringTable.GetText113(), new[] { StringTable.GetText110(), StringTable.GetText114(), StringTable.GetText115() } },
                { StringTable.GetText116(), new[] { StringTable.GetText110(), StringTable.GetText117(), StringTable.GetText118(), StringTable.GetText119(), StringTable.GetText120(), StringTable.GetText121(), StringTable.GetText122(), StringTable.GetText123(), StringTable.GetText124(), StringTable.GetText125(), StringTable.GetText126() } },
                { StringTable.GetText238(), new[] { StringTable.GetText239(), StringTable.GetText240() } },
                { StringTable.GetText299(), new[] { StringTable.GetText110(), StringTable.GetText300(), StringTable.GetText301() } },
            };
        }

        public async Task ResetAsync()
        {
            IsCancelled = true;
            Interlocked.Exchange(ref Options, null)?.A();
            Options = null;

            var registry = await connection.a(GetLocation());
            using (var hosts = await registry.LoadAsync())
            {
                foreach (var database in hosts)
                {
                    if (database.IsInMemory())
                        continue;

                    using (var handle = await database.EnterScopeAsync())
                    {
                        handle.Close2(true);
                    }
                }
            }
        }

        private Sample BuildWindow(Sample sample)
        {
            var window = new Sample(sample.B());
            window.A(sample.d().Subtract(sample.E()));
            window.A(sample.E());
            window.a(true);

            if (!(lastWindow is null) && window.d() <= lastWindow.d() && lastWindow.d() < sample.d())
                window.A(lastWindow.d().AddMilliseconds(1d));

            foreach (var entry in window.B().C())
                ((SortedList<ushort, float>)window.e())[entry.Key] = SampleConstants.LQ;

            return window;
        }

        #endregion

        #region EXCEPTION HANDLING

        private async Task HandleErrorAsync(Exception exception)
        {
            try
            {
                exception.Data.Add(StringTable.GetText48(), GetLocation());
                exception.Data.Add(StringTable.GetString572(), GetHostName());

                var registry = await BuildBatchAsync();
                using (var hosts = await registry.LoadAsync())
                {
                    exception.Data.Add(StringTable.GetString573(), hosts.GetTargetHost()?.GetFilePath());
                }

                exception.Data.Add(StringTable.GetText141(), GetMode());
                if (!string.IsNullOrEmpty(GetTag()))
                    exception.Data.Add(StringTable.GetText142(), GetTag());
                if (!string.IsNullOrEmpty(GetConnectionStatus()))
                    exception.Data.Add(StringTable.GetText145(), GetConnectionStatus());
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region INTERNAL METHODS

        private async Task ProcessRequestAsync(SqliteDatabase database)
        {
            await database.RunWriteAsync(InsertRecordAsync);
        }

        private async Task SaveStateAsync()
        {
            var registry = await BuildBatchAsync();
            using (var hosts = await registry.LoadAsync())
            {
                var target = hosts.GetTargetHost();
                await ProcessRequestAsync(target);

                if (!string.IsNullOrEmpty(GetConnectionStatus()))
                    await SqliteHelper.UpdateRowAsync(target, GetId(), StringTable.GetText145(), GetConnectionStatus());

                if (!string.IsNullOrEmpty(GetTag()))
                    await SqliteHelper.UpdateRowAsync(target, GetId(), StringTable.GetText142(), GetTag());

                if (GetLastSyncTicks() != 0L)
                    await SqliteHelper.UpdateRowAsync(target, GetId(), StringTable.GetText143(), GetLastSyncTicks());

                if (GetNextSyncTicks() != 0L)
                    await SqliteHelper.UpdateRowAsync(target, GetId(), StringTable.GetText144(), GetNextSyncTicks());
            }
        }

        private Task InsertRecordAsync(SqliteConnection connection)
        {
            using (var transaction = connection.BeginTransaction())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = StringTable.GetText302();
                cmd.Parameters.AddWithValue(StringTable.GetText161(), (int)GetMode());
                cmd.Parameters.AddWithValue(StringTable.GetText155(), (int)GetPersistenceMode());
                cmd.Parameters.AddWithValue(StringTable.GetText157(), (int)GetDnsMode());
                cmd.Parameters.AddWithValue(StringTable.GetText164(), IsEnabled() ? 1 : 0);
                cmd.Parameters.AddWithValue(StringTable.GetText154(), GetHostName());
                cmd.Parameters.AddWithValue(StringTable.GetText14(), GetLocation());
                cmd.Parameters.AddWithValue(StringTable.GetText303(), GetId());
                cmd.ExecuteNonQuery();

                // commit
                if (transaction != null)
                    transaction.Commit();
            }
            return Task.CompletedTask;
        }

        private Task UpdateStatusAsync(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = StringTable.GetText304();
                cmd.Parameters.AddWithValue(StringTable.GetText157(), (int)GetDnsMode());
                cmd.Parameters.AddWithValue(StringTable.GetText305(), GetId());
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            return Task.CompletedTask;
        }

        private Task UpdateFlagAsync(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = StringTable.GetText306();
                cmd.Parameters.AddWithValue(StringTable.GetText164(), IsEnabled() ? 1 : 0);
                cmd.Parameters.AddWithValue(StringTable.GetText305(), GetId());
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            return Task.CompletedTask;
        }

        private Task UpdateCountAsync(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = StringTable.GetText307();
                cmd.Parameters.AddWithValue(StringTable.GetText155(), (int)GetPersistenceMode());
                cmd.Parameters.AddWithValue(StringTable.GetText305(), GetId());
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            return Task.CompletedTask;
        }

        private Task DeleteRowAsync(SqliteConnection connection)
        {
            using (var transaction = connection.BeginTransaction())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = StringTable.GetText308() + StringTable.GetText83();
                cmd.Parameters.AddWithValue(StringTable.GetText309(), GetLocation());
                cmd.ExecuteNonQuery();

                // commit
                if (transaction != null)
                    transaction.Commit();
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
