/*
 * Checks a SQLite database file's version and runs queued statements in the background. The static
 * constructor starts one worker that reads strings from an unbounded channel and passes each to
 * ValidateDatabaseAsync in arrival order. ValidateDatabase opens the file, runs a query taken from
 * the string table, and compares the first returned value with an expected text.
 * ValidateDatabaseAsync formats its argument, executes it as a non-query, and journals it, unless
 * it is a retry.
 */
using System;
using System.Text;
using Microsoft.Data.Sqlite;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Data.Common;
using System.Threading.Tasks;

namespace Commands
{
    /// <summary>
    /// 数据库操作，目前选用Microsoft.Data.Sqlite
    /// </summary>
    public static class SqliteVersionChecker
    {
        #region data access to local database

        /// <summary>
        /// Started once, on first use of the class; it keeps reading until the channel is
        /// completed.
        /// </summary>
        static System.Threading.Tasks.Task workerTask = null;

        /// <summary>
        /// Any code can write here; each message is handled by ReadMessagesAsync, one at a time.
        /// </summary>
        public static System.Threading.Channels.Channel<string> MessageChannel =
            System.Threading.Channels.Channel.CreateUnbounded<string>();

        static SqliteVersionChecker()
        {
            workerTask = System.Threading.Tasks.Task.Factory.StartNew(() => ReadMessagesAsync());
        }

        public static bool ValidateDatabase(string databasePath, Cache.ErrorCallback onError = null)
        {
            // A missing file counts as valid, so a database that has not been created yet is not
            // rejected.
            if (!File.Exists(databasePath)) { return true; }
            var isRight = false;

            try
            {
                using (SqliteConnection connection = AppPaths.CreateConnection(databasePath, false))
                {
                    using (var command = connection.CreateCommand())
                    {
                        connection.Open();

                        command.CommandText = Localization.StringTable.GetText330();

                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first column of the first row is compared; an empty result
                            // leaves isRight false.
                            if (reader.Read())
                            {
                                var version = reader.GetString(0);

                                if (version == Localization.StringTable.GetText331()) { isRight = true; }
                            }
                        }
                    }
                }
            }
            catch (Exception exWhenLinkToDb)
            {
                Console.WriteLine(Localization.StringTable.GetText332() + exWhenLinkToDb.Message);

                // Any failure, including opening the connection, ends with false after the message
                // is logged and the optional callback is invoked.
                if (onError != null) { onError(exWhenLinkToDb); }
            }

            return isRight;
        }

        private static async Task ReadMessagesAsync()
        {
            while (await MessageChannel.Reader.WaitToReadAsync())
            {
                var message = await MessageChannel.Reader.ReadAsync();

                await ValidateDatabaseAsync(message);
            }
        }


        public static async Task ValidateDatabaseAsync(string databasePath, bool retry = false)
        {
            var sql = databasePath;

            // On retry the text is used unchanged and is not journalled again.
            if (!retry)
            {
                sql = SqlFormatter.Format(databasePath);
            }

            using (var database = sql.Db())
            {
                await database.CreateCommandAndExecuteNonQueryAsync();
            }

            if (!retry)
            {
                // Recording happens only after execution completes, so a statement whose execution
                // throws is never journalled.
                SqlJournal.Writer.Record(sql);
            }
        }

        #endregion
    }
}
