/*
 * Wraps one SQLite database and routes access to it through a single connection that OpenAsync
 * creates: a shared-cache in-memory database for one scope, otherwise a file whose path depends on
 * mode, scope and name. Callers use RunAsync and RunWriteAsync directly or take a ScopedHandle,
 * which holds a lease from the gate and forwards to the same methods. On a database with no
 * parent, each run first awaits CheckExpiredAsync, then runs the callback inside a using block
 * over the gate. On failure it reports through ErrorOccurred or rethrows, then makes at most one
 * retry attempt, recording errors in the shared failures list. Store objects are created per type
 * and cached against the connection until CloseConnection disposes them, and a clone forwards runs
 * and loads to its parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using c;
using Cache;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;
using Utils;

namespace Storage
{
    /// <summary>
    /// SQLite データベースを表すクラスです。
    /// </summary>
    public partial class SqliteDatabase
    {

        /// <summary>
        /// Called by CloseConnection with the connection when a close is not forced. When null,
        /// CloseConnection closes and disposes the connection itself.
        /// </summary>
        internal ConnectionReleaser releaseConnection;
        /// <summary>
        /// Set to true when a recovery attempt ends in CombinedException. After that, RunAsync and
        /// RunWriteAsync skip the whole recovery block, so later failures are neither reported nor
        /// retried.
        /// </summary>
        private bool recoveryFailed;
        /// <summary>
        /// Set only by the cloning constructor. When non-null, every load and run forwards here,
        /// and CloseConnection returns without touching anything.
        /// </summary>
        private readonly SqliteDatabase parent;
        private string scope;
        private string name;
        private long version;
        /// <summary>
        /// Stored from OpenAsync's last argument and exposed only through GetSource and SetSource.
        /// </summary>
        private string source;
        private long size;
        public bool isReadOnly;
        /// <summary>
        /// Backs both IsReadOnly and IsWriteDisabled, so the two always report the same value.
        /// </summary>
        private bool readOnly;
        private DateTime startedAt;
        private DateTime endedAt;
        /// <summary>
        /// Stays null unless OpenAsync is called with its open flag set. CloseConnection sets it
        /// back to null, and RetryAsync throws MissingConnectionException when it finds it null.
        /// </summary>
        private SqliteConnection connection;
        /// <summary>
        /// Drives several choices. Default mode puts the file under an extra folder plus the scope,
        /// while other modes put it directly under AppPaths.BkE. Primary and Secondary make
        /// LoadAsync pass true as the second argument to each new store. Only Default makes
        /// OpenAsync treat the connection as writable.
        /// </summary>
        protected ReadMode mode;

        /// <summary>
        /// Cache of store objects keyed by typeof(T).ToString(), filled by LoadAsync when its flag
        /// is true. CloseConnection disposes every entry and clears the cache.
        /// </summary>
        private readonly Dictionary<string, StoreBase> stores = new Dictionary<string, StoreBase>();
        /// <summary>
        /// Every run callback executes inside a using block over the awaited result of gate.A, and
        /// ScopedHandle keeps that result as its lease until disposed.
        /// </summary>
        protected readonly global::A.AsyncGate gate = new global::A.AsyncGate(StringTable.GetText0());
        /// <summary>
        /// Shared across calls and capped at 3 by the retry loops. Only the non-generic RunAsync
        /// and RunWriteAsync clear it on success, so errors recorded by the generic variants stay
        /// until one of those succeeds.
        /// </summary>
        private readonly List<Exception> failures = new List<Exception>();
        /// <summary>
        /// Starts at Clock.Now. LoadAsync later overwrites it with Clock.UtcNow, so the first value
        /// and later values come from different clocks.
        /// </summary>
        private DateTime timestamp = Clock.Now;
        /// <summary>
        /// Starts at -1 and is changed only through SetMinId.
        /// </summary>
        private long minId = -1L;
        /// <summary>
        /// All four revision fields start at -1. IsRangeValid treats a start or end of -1 as not
        /// yet loaded, which makes the comparison methods call EnsureLoadedAsync first.
        /// </summary>
        private long startRevision = -1L;
        private long endRevision = -1L;
        private long currentRevision = -1L;
        private long latestRevision = -1L;

        /// <summary>
        /// <see cref="SqliteDatabase" />の新しいインスタンスを初期化します。
        /// </summary>
        protected SqliteDatabase() : base()
        {
        }

        /// <summary>
        /// Builds a clone from the argument, not from the instance Clone is called on. It copies
        /// mode, name and scope but no connection, stores or revisions. Because parent is set,
        /// loads and runs go to the original, and closing the clone's connection does nothing.
        /// </summary>
        private SqliteDatabase(SqliteDatabase n) : this()
        {
            parent = n;
            mode = n.mode;
            SetName(n.GetName());
            SetScope(n.GetScope());
        }

        /// <summary>
        /// 状態が変化した時に発生するイベントです。
        /// </summary>
        public event Func<Task> StateChanged;

        /// <summary>
        /// 処理に失敗した時に発生するイベントです。
        /// </summary>
        public event Func<Exception, Task> ErrorOccurred;

        /// <summary>
        /// 永続化の種類を取得します。
        /// </summary>
        public ReadMode GetMode() => mode;

        /// <summary>
        /// スコープを取得します。
        /// </summary>
        public string GetScope() => scope;

        /// <summary>
        /// スコープを設定します。
        /// </summary>
        public void SetScope(string n) => scope = n;

        /// <summary>
        /// 名前を取得します。
        /// </summary>
        public string GetName() => name;

        /// <summary>
        /// 名前を設定します。
        /// </summary>
        public void SetName(string n) => name = n;

        /// <summary>
        /// 一時的であるかどうかを取得します。
        /// </summary>
        public bool IsInMemory() => mode == ReadMode.Primary;

        /// <summary>
        /// 既定のスコープであるかどうかを取得します。
        /// </summary>
        public bool IsDefaultScope() => GetScope() == StringTable.GetText1();

        /// <summary>
        /// タイムスタンプを取得します。
        /// </summary>
        internal DateTime GetTimestamp() => timestamp;

        /// <summary>
        /// タイムスタンプを設定します。
        /// </summary>
        protected void SetTimestamp(DateTime n) => timestamp = n;

        /// <summary>
        /// データベースファイルのパスを取得します。
        /// </summary>
        public string GetFilePath() =>
            mode switch
            {
                ReadMode.Default => Path.Combine(AppPaths.BkE, StringTable.GetText2(), GetScope(), GetName()),
                _                => Path.Combine(AppPaths.BkE, GetName())
            };

        /// <summary>
        /// バージョンを取得します。
        /// </summary>
        public long GetVersion() => version;

        /// <summary>
        /// バージョンを設定します。
        /// </summary>
        public void SetVersion(long n) => version = n;

        /// <summary>
        /// ソースを取得します。
        /// </summary>
        public string GetSource() => source;

        /// <summary>
        /// ソースを設定します。
        /// </summary>
        public void SetSource(string n) => source = n;

        /// <summary>
        /// サイズを取得します。
        /// </summary>
        public long GetSize() => size;

        /// <summary>
        /// サイズを設定します。
        /// </summary>
        public void SetSize(long n) => size = n;

        /// <summary>
        /// 読み取り専用であるかどうかを取得します。
        /// </summary>
        public bool IsReadOnly() => readOnly;

        /// <summary>
        /// 読み取り専用であるかどうかを設定します。
        /// </summary>
        public void SetReadOnly(bool n) => readOnly = n;

        /// <summary>
        /// スコープを開始します。
        /// </summary>
        public Task<SqliteDatabase.ScopedHandle> EnterScope() => SqliteDatabase.ScopedHandle.Begin(this);

        /// <summary>
        /// スコープを開始します。
        /// </summary>
        public Task<SqliteDatabase.ScopedHandle> EnterScopeAsync() => SqliteDatabase.ScopedHandle.Begin(this);

        /// <summary>
        /// 開始日時を取得します。
        /// </summary>
        private DateTime GetStartedAt() => startedAt;

        /// <summary>
        /// 開始日時を設定します。
        /// </summary>
        private void SetStartedAt(DateTime n) => startedAt = n;

        /// <summary>
        /// 終了日時を取得します。
        /// </summary>
        private DateTime GetEndedAt() => endedAt;

        /// <summary>
        /// 終了日時を設定します。
        /// </summary>
        private void SetEndedAt(DateTime n) => endedAt = n;

        /// <summary>
        /// 最小の識別子を取得します。
        /// </summary>
        public long GetMinId() => minId;

        /// <summary>
        /// 最小の識別子を設定します。
        /// </summary>
        public void SetMinId(long n) => minId = n;

        /// <summary>
        /// 開始日時と終了日時を含む時間の範囲を取得します。
        /// </summary>
        public Seldevel.Common.DateTimeRange GetRange() => new Seldevel.Common.DateTimeRange(GetStartedAt(), GetEndedAt());

        /// <summary>
        /// 書き込みが無効であるかどうかを取得します。
        /// </summary>
        public bool IsWriteDisabled() => IsReadOnly();

        /// <summary>
        /// 共有の<see cref="SqliteConnection" />を取得します。
        /// </summary>
        protected SqliteConnection GetConnection() => connection;

        /// <summary>
        /// 共有の<see cref="SqliteConnection" />を設定します。
        /// </summary>
        protected void SetConnection(SqliteConnection n) => connection = n;

        /// <summary>
        /// 共有の<see cref="SqliteConnection" />を所有しているかどうかを取得します。
        /// </summary>
        internal bool HasConnection() => GetConnection() is {};

        /// <summary>
        /// Passing true forces Close and Dispose even when a releaser is set. In this file it is
        /// reached only through ScopedHandle.Close2.
        /// </summary>
        private void CloseConnection(bool n = false)
        {
            // A clone never tears down the parent's stores or connection.
            if (parent is {})
            {
                return;
            }

            if (!HasConnection())
            {
                return;
            }

            // Iterates over a snapshot from ToList, so the dictionary is not enumerated directly
            // while its stores are disposed. The dictionary is cleared right after.
            foreach (KeyValuePair<string, StoreBase> p in stores.ToList())
            {
                p.Value.Dispose();
            }

            stores.Clear();

            // Without a releaser, or when forced, the connection is closed and disposed here.
            // Otherwise ownership passes to releaseConnection, which receives the still-open
            // connection.
            if (n || releaseConnection is null)
            {
                GetConnection()?.Close();
                GetConnection()?.Dispose();
            }
            else
            {
                releaseConnection(GetConnection());
            }

            // Clearing the field makes HasConnection false, so a second call returns at the second
            // guard.
            SetConnection((SqliteConnection)null);
        }

        /// <summary>
        /// 指定したデータベースに処理を委ねるクローンを作成します。
        /// </summary>
        public SqliteDatabase Clone(SqliteDatabase n) => new SqliteDatabase(n);

        /// <summary>
        /// 指定した型のストアにアクセスするためのインスタンスを取得します。
        /// </summary>
        /// <exception cref="Exception">データベースを利用できない場合にスローされる例外です。</exception>
        public async Task<T> LoadAsync<T>(bool n = true) where T : StoreBase
        {
            // A clone hands the request to its parent, so the parent's store cache and connection
            // are used.
            if (parent is {})
            {
                return await parent.LoadAsync<T>(n);
            }

            // Unlike the run methods, which return quietly here, loading throws. The message uses
            // one of two texts depending on whether the database file exists at GetFilePath.
            if (!await CheckExpiredAsync(Clock.UtcNow))
            {
                if (!File.Exists(GetFilePath()))
                {
                    throw new Exception(StringTable.GetText335() + typeof(T) + StringTable.GetText336() + GetFilePath());
                }
                else
                {
                    throw new Exception(StringTable.GetText335() + typeof(T) + StringTable.GetText337() + GetFilePath());
                }
            }

            SetTimestamp(Clock.UtcNow);

            // With n true, the store is looked up in the cache first. With n false, a fresh
            // instance is always built and never cached. For example, calling
            // LoadAsync<StoreRecord>(true) twice creates one instance and returns it both times.
            if (!n || !stores.TryGetValue(typeof(T).ToString(), out StoreBase dy))
            {
                // Activator.CreateInstance needs T to have a public parameterless constructor, or
                // this line throws.
                dy = (T)Activator.CreateInstance(typeof(T));

                // A new store gets the current connection and true when the mode is Secondary or
                // Primary, and false in Default mode.
                dy.A(
                    GetConnection(),
                    GetMode() == ReadMode.Secondary || GetMode() == ReadMode.Primary
                );

                if (n)
                {
                    stores[typeof(T).ToString()] = dy;
                }
            }
            else
            {
                // A cached store is not given the connection again. Only when the connection is a
                // LockedSqliteConnection is it handed that connection's CurrentTransaction().
                if (GetConnection() is LockedSqliteConnection dg)
                {
                    dy.A(dg.CurrentTransaction());
                }
            }

            return (T)dy;
        }

        /// <summary>
        /// 処理を実行し、失敗した時は再試行します。
        /// </summary>
        public async Task RunAsync(Func<SqliteConnection, Task> n)
        {
            if (parent is {})
            {
                await parent.RunAsync(n);
                return;
            }

            // Stays null on success. That is how the code after the first gate block tells success
            // from failure.
            Exception failure = null;

            // When the expiry check fails, the callback is skipped without any error or event.
            if (!await CheckExpiredAsync(Clock.UtcNow))
            {
                return;
            }

            // The callback runs inside a using block over the gate result. The exception is only
            // captured here, so recovery runs after that block has ended.
            using (await gate.A(new TimeSpan()))
            {
                try
                {
                    await n(GetConnection());
                }
                catch (Exception r)
                {
                    failure = r;
                }
            }

            if (failure is null)
            {
                // A success resets the shared error list, which restores the full retry budget for
                // later calls.
                failures.Clear();
                return;
            }

            // Recovery runs in a second gate block. HandleFailureAsync either raises ErrorOccurred
            // or rethrows the original exception, and a rethrow skips the retry entirely.
            using (await gate.A(new TimeSpan()))
            {
                if (!recoveryFailed)
                {
                    try
                    {
                        await HandleFailureAsync(failure);
                        // RetryAsync makes at most one new attempt. A failure there is reported
                        // again and ends in an AggregateException.
                        await RetryAsync(n, 3);
                    }
                    catch (CombinedException)
                    {
                        // Latches recovery off for all later calls, then reports the original
                        // failure once more.
                        recoveryFailed = true;
                        await HandleFailureAsync(failure);
                    }
                }
            }
        }

        /// <summary>
        /// 処理に失敗した時の対応を行います。
        /// </summary>
        private async Task HandleFailureAsync(Exception n)
        {
            // With a subscriber, the exception is passed to the event and swallowed here. With
            // none, it propagates to the caller.
            if (ErrorOccurred is {})
            {
                await ErrorOccurred(n);
                return;
            }

            throw n;
        }

        /// <summary>
        /// 結果を返す処理を実行し、失敗した時は再試行します。
        /// </summary>
        public async Task<T> RunAsync<T>(Func<SqliteConnection, Task<T>> n)
        {
            if (parent is {})
            {
                // This generic version follows the same path as RunAsync, but returns the
                // callback's value.
                return await parent.RunAsync<T>(n);
            }

            if (!await CheckExpiredAsync(Clock.UtcNow))
            {
                // An expired database yields default(T), for example 0 for long and null for a
                // reference type.
                return default;
            }

            Exception failure;

            using (await gate.A(new TimeSpan()))
            {
                try
                {
                    // Returning from inside the using block still disposes the gate result before
                    // the value reaches the caller.
                    return await n(GetConnection());
                }
                catch (Exception r)
                {
                    failure = r;
                }
            }

            using (await gate.A(new TimeSpan()))
            {
                if (!recoveryFailed)
                {
                    try
                    {
                        await HandleFailureAsync(failure);
                        // A successful retry returns its value. If the retry throws an
                        // AggregateException, it propagates out of this method, because only
                        // CombinedException is caught.
                        return await RetryAsync<T>(n, 3);
                    }
                    catch (CombinedException)
                    {
                        recoveryFailed = true;
                        await HandleFailureAsync(failure);
                    }
                }
            }

            // Reached when recovery is latched off, or when ErrorOccurred handles the second
            // report. Either way the caller gets default(T).
            return default;
        }

        /// <summary>
        /// 書き込み処理を実行し、失敗した時は再試行します。
        /// </summary>
        public async Task RunWriteAsync(Func<SqliteConnection, Task> n)
        {
            // Follows exactly the same steps as the non-generic RunAsync. Only the parent method
            // it forwards to differs.
            if (parent is {})
            {
                await parent.RunWriteAsync(n);
                return;
            }

            Exception failure = null;

            if (!await CheckExpiredAsync(Clock.UtcNow))
            {
                return;
            }

            using (await gate.A(new TimeSpan()))
            {
                try
                {
                    await n(GetConnection());
                }
                catch (Exception r)
                {
                    failure = r;
                }
            }

            if (failure is null)
            {
                failures.Clear();
                return;
            }

            using (await gate.A(new TimeSpan()))
            {
                if (!recoveryFailed)
                {
                    try
                    {
                        await HandleFailureAsync(failure);
                        await RetryAsync(n, 3);
                    }
                    catch (CombinedException)
                    {
                        recoveryFailed = true;
                        await HandleFailureAsync(failure);
                    }
                }
            }
        }

        /// <summary>
        /// 結果を返す書き込み処理を実行し、失敗した時は再試行します。
        /// </summary>
        public async Task<T> RunWriteAsync<T>(Func<SqliteConnection, Task<T>> n)
        {
            // Mirrors RunAsync<T> step for step and forwards to the parent's RunWriteAsync<T>.
            if (parent is {})
            {
                return await parent.RunWriteAsync<T>(n);
            }

            if (!await CheckExpiredAsync(Clock.UtcNow))
            {
                return default;
            }

            Exception failure;

            using (await gate.A(new TimeSpan()))
            {
                try
                {
                    return await n(GetConnection());
                }
                catch (Exception r)
                {
                    failure = r;
                }
            }

            using (await gate.A(new TimeSpan()))
            {
                if (!recoveryFailed)
                {
                    try
                    {
                        await HandleFailureAsync(failure);
                        return await RetryAsync<T>(n, 3);
                    }
                    catch (CombinedException)
                    {
                        recoveryFailed = true;
                        await HandleFailureAsync(failure);
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// パス、期間、バージョンを含む文字列を生成します。
        /// </summary>
        public override string ToString() => string.Format(StringTable.GetText3(), GetFilePath(), GetStartedAt(), GetEndedAt(), GetVersion());

        /// <summary>
        /// リビジョンの範囲が読み込まれているかどうかを取得します。
        /// </summary>
        public virtual bool IsRangeValid() => GetStartRevision() > -1 && GetEndRevision() > -1;

        /// <summary>
        /// 開始リビジョンを取得します。
        /// </summary>
        protected internal long GetStartRevision() => startRevision;

        /// <summary>
        /// 開始リビジョンを設定します。
        /// </summary>
        protected internal void SetStartRevision(long n) => startRevision = n;

        /// <summary>
        /// 終了リビジョンを取得します。
        /// </summary>
        protected internal long GetEndRevision() => endRevision;

        /// <summary>
        /// 終了リビジョンを設定します。
        /// </summary>
        protected internal void SetEndRevision(long n) => endRevision = n;

        /// <summary>
        /// 現在のリビジョンを取得します。
        /// </summary>
        protected internal long GetCurrentRevision() => currentRevision;

        /// <summary>
        /// 現在のリビジョンを設定します。
        /// </summary>
        protected internal void SetCurrentRevision(long n) => currentRevision = n;

        /// <summary>
        /// 最新のリビジョンを取得します。
        /// </summary>
        protected internal long GetLatestRevision() => latestRevision;

        /// <summary>
        /// 最新のリビジョンを設定します。
        /// </summary>
        protected internal void SetLatestRevision(long n) => latestRevision = n;

        /// <summary>
        /// リビジョンの情報を読み込みます。
        /// </summary>
        internal async Task EnsureLoadedAsync()
        {
            // Runs ReadRevisionsAsync through the run path, so an expired database leaves the
            // revisions at their current values.
            await RunAsync(ReadRevisionsAsync);
        }

        /// <summary>
        /// 指定したデータベースの方が新しいリビジョンを持つかどうかを取得します。
        /// </summary>
        internal async Task<bool> HasNewerRevisionAsync(SqliteDatabase n)
        {
            // Each side loads its own revisions only if its start or end is still -1, so a second
            // comparison issues no queries.
            if (!IsRangeValid())
            {
                await EnsureLoadedAsync();
            }

            if (!n.IsRangeValid())
            {
                await n.EnsureLoadedAsync();
            }

            // The result is true if either bound of n is larger. For example, this 5..10 against n
            // 5..12 gives true, and against n 5..10 gives false.
            return n.GetStartRevision() > GetStartRevision() || n.GetEndRevision() > GetEndRevision();
        }

        /// <summary>
        /// 指定したリビジョンが終了リビジョン以下であるかどうかを取得します。
        /// </summary>
        internal async Task<bool> IsUpToRevisionAsync(long n)
        {
            // Loads the revision range once, on the first call that finds it invalid.
            if (!IsRangeValid())
            {
                await EnsureLoadedAsync();
            }

            // For example, with an end revision of 10, an argument of 10 gives true and 11 gives
            // false.
            return n <= GetEndRevision();
        }

        /// <summary>
        /// Copies only the start and end revisions. Current and latest revisions keep their own
        /// values.
        /// </summary>
        internal void CopyRevisionFrom(SqliteDatabase n)
        {
            SetEndRevision(n.GetEndRevision());
            SetStartRevision(n.GetStartRevision());
        }

        /// <summary>
        /// Writes the new value through a StoreRecord, then updates the in-memory current revision.
        /// For example, with a current revision of 7, an argument of 5 or 7 returns at once and 8
        /// writes.
        /// </summary>
        public async Task PruneBeforeAsync(long n)
        {
            if (n <= GetCurrentRevision())
            {
                return;
            }

            // The callback ignores the connection it receives and goes through LoadAsync.
            // LoadAsync does not use the gate, so it can run inside the run's gate block.
            await RunWriteAsync(async f =>
            {
                var g = await LoadAsync<StoreRecord>(true);
                // The database version and the target revision are assigned to the Value of the
                // objects returned by c() and D(). The cast then selects the StoreBase member D().
                g.c().Value = GetVersion();
                g.D().Value = n;
                ((StoreBase)g).D();
            });

            // Runs only if RunWriteAsync returned without throwing.
            SetCurrentRevision(n);
        }

        /// <summary>
        /// Same pattern as PruneBeforeAsync, but it uses StoreRecordWriter and compares against and
        /// updates the latest revision.
        /// </summary>
        public async Task PruneAfterAsync(long n)
        {
            if (n <= GetLatestRevision())
            {
                return;
            }

            await RunWriteAsync(async f =>
            {
                var g = await LoadAsync<StoreRecordWriter>(true);
                g.c().Value = GetVersion();
                g.D().Value = n;
                ((StoreBase)g).D();
            });

            SetLatestRevision(n);
        }

        /// <summary>
        /// Goes through RunWriteAsync&lt;long&gt;, so an expired database or a swallowed failure
        /// yields 0.
        /// </summary>
        public async Task<long> CountAsync()
        {
            return await RunWriteAsync<long>(CountEntriesAsync);
        }

        /// <summary>
        /// The loop ends after the first attempt, whether it succeeds or fails. If failures already
        /// holds o entries, no attempt is made and the AggregateException is thrown at once. For
        /// example, with an empty list and one failure, the list ends with one entry and the
        /// exception wraps it.
        /// </summary>
        private async Task RetryAsync(Func<SqliteConnection, Task> n, int o = 3)
        {
            var p = false;

            while (!p && failures.Count < o)
            {
                try
                {
                    if (GetConnection() is null)
                    {
                        // The message includes the attempt number failures.Count + 1 and the
                        // database name.
                        throw new MissingConnectionException(StringTable.GetText338() + (failures.Count + 1) + StringTable.GetText339() + GetName());
                    }

                    await n(GetConnection());
                    p = true;
                }
                catch (Exception e)
                {
                    // Each retry failure is reported before it is recorded. With no ErrorOccurred
                    // subscriber, the exception leaves here and is never added to failures.
                    await HandleFailureAsync(e);

                    // The same exception instance seen twice ends the retry with everything
                    // recorded so far.
                    if (failures.Contains(e))
                    {
                        throw new AggregateException(failures);
                    }

                    failures.Add(e);
                    break;
                }
            }

            if (!p)
            {
                throw new AggregateException(failures);
            }
        }

        /// <summary>
        /// Same control flow as the non-generic retry, but with no null-connection check. On
        /// success it returns the callback's value directly.
        /// </summary>
        private async Task<T> RetryAsync<T>(Func<SqliteConnection, Task<T>> n, int o = 3)
        {
            while (failures.Count < o)
            {
                try
                {
                    return await n(GetConnection());
                }
                catch (Exception e)
                {
                    await HandleFailureAsync(e);

                    if (failures.Contains(e))
                    {
                        throw new AggregateException(failures);
                    }

                    failures.Add(e);
                    break;
                }
            }

            throw new AggregateException(failures);
        }

        /// <summary>
        /// Runs synchronously on the given connection and returns a completed task. It reuses one
        /// command object for three queries, replacing the text each time.
        /// </summary>
        private Task ReadRevisionsAsync(SqliteConnection n)
        {
            using (var o = n.CreateCommand())
            {
                o.CommandText = StringTable.GetText4();
                // The scalar results of the first two queries go through ValueConverter.A with 0L
                // as the second argument and set the end and start revisions.
                SetEndRevision(ValueConverter.A<long>(o.ExecuteScalar(), 0L));

                o.CommandText = StringTable.GetText5();
                SetStartRevision(ValueConverter.A<long>(o.ExecuteScalar(), 0L));

                o.CommandText = StringTable.GetText6();

                using (var p = o.ExecuteReader())
                {
                    // Only the first row is read: column 0 gives the current revision and column 1
                    // the latest. With no row, both keep their earlier values.
                    if (p.Read())
                    {
                        SetCurrentRevision(DataReaderValue.A<long>(p, 0, 0L));
                        SetLatestRevision(DataReaderValue.A<long>(p, 1, -1L));
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignores the connection it is given and uses the cached StoreRecordReader. It sets the
        /// version on c() and converts the result of d() with 0L as the second argument.
        /// </summary>
        private async Task<long> CountEntriesAsync(SqliteConnection n)
        {
            var o = await LoadAsync<StoreRecordReader>(true);
            o.c().Value = GetVersion();
            return ValueConverter.A<long>(o.d(), 0L);
        }

        /// <summary>
        /// <see cref="SqliteDatabase" />へのアクセスを排他的に行うためのハンドルです。
        /// </summary>
        public class ScopedHandle : IDisposable
        {

            /// <summary>
            /// Cleared by Dispose, so any member called after disposal throws
            /// NullReferenceException.
            /// </summary>
            private SqliteDatabase database;
            /// <summary>
            /// The gate result awaited in CreateAsync. Disposing the handle disposes this lease.
            /// </summary>
            private IDisposable lease;
            private bool disposed;

            /// <summary>
            /// Calls gate.A() once without awaiting or keeping its result. CreateAsync then awaits
            /// gate.A with a zero TimeSpan and keeps that result as the lease.
            /// </summary>
            internal static Task<ScopedHandle> Begin(SqliteDatabase n)
            {
                n.gate.A();
                return CreateAsync(n);
            }

            /// <summary>
            /// The handle's fields are assigned through an object initializer, after the lease has
            /// been awaited.
            /// </summary>
            private static async Task<ScopedHandle> CreateAsync(SqliteDatabase n)
            {
                return new ScopedHandle()
                {
                    database = n,
                    lease = await n.gate.A(new TimeSpan()),
                };
            }

            /// <summary>
            /// タイムスタンプを取得します。
            /// </summary>
            public DateTime GetTimestamp() => database.GetTimestamp();

            /// <summary>
            /// タイムスタンプを設定します。
            /// </summary>
            public void SetTimestamp(DateTime n) => database.SetTimestamp(n);

            /// <summary>
            /// 開始日時を取得します。
            /// </summary>
            public DateTime GetStartedAt() => database.GetStartedAt();

            /// <summary>
            /// 開始日時を設定します。
            /// </summary>
            public void SetStartedAt(DateTime n) => database.SetStartedAt(n);

            /// <summary>
            /// 終了日時を取得します。
            /// </summary>
            public DateTime GetEndedAt() => database.GetEndedAt();

            /// <summary>
            /// 終了日時を設定します。
            /// </summary>
            public void SetEndedAt(DateTime n) => database.SetEndedAt(n);

            /// <summary>
            /// 開始日時と終了日時を含む時間の範囲を取得します。
            /// </summary>
            public Seldevel.Common.DateTimeRange GetRange() => database.GetRange();

            /// <summary>
            /// 接続を強制的に閉じるかどうかを指定して終了処理を実行します。
            /// </summary>
            public void Close2(bool n = false) => database.CloseConnection(n);

            /// <summary>
            /// 処理を実行します。
            /// </summary>
            public async Task RunAsync(Func<SqliteConnection, Task> n)
            {
                // Each run method forwards to the database's own method, so expiry checks, gate
                // blocks and retries all apply as they do there.
                await database.RunAsync(n);
            }

            /// <summary>
            /// 結果を返す処理を実行します。
            /// </summary>
            public async Task<T> RunAsync<T>(Func<SqliteConnection, Task<T>> n)
            {
                return await database.RunAsync<T>(n);
            }

            /// <summary>
            /// 書き込み処理を実行します。
            /// </summary>
            public async Task RunWriteAsync(Func<SqliteConnection, Task> n)
            {
                await database.RunWriteAsync(n);
            }

            /// <summary>
            /// 結果を返す書き込み処理を実行します。
            /// </summary>
            public async Task<T> RunWriteAsync<T>(Func<SqliteConnection, Task<T>> n)
            {
                return await database.RunWriteAsync<T>(n);
            }

            /// <summary>
            /// 指定した型のストアにアクセスするためのインスタンスを取得します。
            /// </summary>
            public async Task<T> LoadAsync<T>(bool n = true) where T : StoreBase
            {
                return await database.LoadAsync<T>(n);
            }

            /// <summary>
            /// Idempotent because of the disposed flag. With n false, the handle is only marked
            /// disposed, and the lease and database reference are kept.
            /// </summary>
            private void Dispose(bool n)
            {
                if (!disposed)
                {
                    if (n)
                    {
                        lease?.Dispose();
                        lease = null;
                        database = null;
                    }

                    disposed = true;
                }
            }

            /// <summary>
            /// <see cref="ScopedHandle"/>が使用しているすべてのリソースを解放します。
            /// </summary>
            public void Dispose() => Dispose(true);

        }

        /// <summary>
        /// The type of releaseConnection. It receives the connection that CloseConnection would
        /// otherwise close and dispose.
        /// </summary>
        internal delegate void ConnectionReleaser(SqliteConnection p0);

        /// <summary>
        /// 指定した名前とスコープのデータベースを開きます。
        /// </summary>
        public static async Task<SqliteDatabase> OpenAsync(string n, string o, bool p, ReadMode q, string r)
        {
            // OpenAsync takes, in order, the name, the scope, whether to create a connection, the
            // mode and the source. With the third argument false, the database is returned without
            // a connection.
            var t = new SqliteDatabase();
            t.SetName(n);
            t.SetScope(o);
            t.mode = q;
            t.SetSource(r);

            if (p)
            {
                // Only Default mode is writable. For other modes the connection is created but
                // opened only by AppPaths.a or not at all.
                var writable = q == ReadMode.Default;

                // This scope is compared with the same text that IsDefaultScope uses. It gets a
                // named in-memory database instead of a file.
                if (o == StringTable.GetText1())
                {
                    // With SQLite's shared cache, connections that open the same in-memory data
                    // source name see the same database, which lives as long as any of them stays
                    // open.
                    var u = new SqliteConnectionStringBuilder
                    {
                        DataSource = $"{StringTable.GetText334()}{n}",
                        Mode = SqliteOpenMode.Memory,
                        Cache = SqliteCacheMode.Shared
                    };

                    t.SetConnection(new SqliteConnection(u.ConnectionString));

                    // Only a writable in-memory database is opened and filled through SqliteHelper
                    // here. A non-writable one is left unopened.
                    if (writable)
                    {
                        t.GetConnection().Open();
                        SqliteHelper.InsertGroups(t.GetConnection(), RecordStore.GroupColumns);
                        SqliteHelper.InsertRecords(t.GetConnection(), RecordStore.ColumnFormats);
                        SqliteHelper.PurgeOlderThan(t.GetConnection(), RecordStore.DefaultRetryDelay);
                        SqliteHelper.CreateSchema(t.GetConnection());
                    }
                }
                else
                {
                    // For a file database, the connection is whatever AppPaths.a returns for the
                    // file path and the writable flag.
                    t.SetConnection(AppPaths.a(t.GetFilePath(), writable));
                }

                // Awaited after the connection is set, and its result is discarded. A failed check
                // does not stop OpenAsync from returning the database.
                await t.CheckExpiredAsync(Clock.UtcNow);
            }

            return t;
        }

    }

}
