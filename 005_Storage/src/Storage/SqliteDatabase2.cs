/*
 * Runs caller-supplied work against a SQLite database one call at a time: every method waits on
 * the shared gate, opens a new connection from the stored string, runs the delegate synchronously,
 * then disposes the connection and releases the gate lease. The methods differ only in whether a
 * result is returned.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Storage {
	public class SqliteDatabase2 : Database.IDatabase<SqliteConnection> {

		private string connectionString;
		/// <summary>
		/// One gate per instance, so calls are serialized only among those made through the same
		/// object.
		/// </summary>
		private Concurrency.AsyncGate gate = new Concurrency.AsyncGate(Localization.StringTable.GetText108());

		public SqliteDatabase2 (string connectionString) {
			this.connectionString = connectionString;
		}

		public async Task ExecuteAsync (Action<SqliteConnection> action, bool exclusive = false) {
			// The nesting closes the connection before the lease is released, even if the delegate
			// throws.
			using (var lease = await gate.LockAsync(default(TimeSpan))) {
				using (var connection = new SqliteConnection(connectionString)) {
					connection.Open();
					action(connection);
				}
			}
		}

		public async Task<TResult> QueryAsync<TResult> (Func<SqliteConnection, TResult> func, bool exclusive = false) {
			using (var lease = await gate.LockAsync(default(TimeSpan))) {
				using (var connection = new SqliteConnection(connectionString)) {
					connection.Open();
					// The result is returned after the connection is disposed, so it must not
					// depend on the open connection, such as a live reader.
					return func(connection);
				}
			}
		}

		public async Task ExecuteOnConnectionAsync (Action<SqliteConnection> action, bool exclusive = false) {
			using (var lease = await gate.LockAsync(default(TimeSpan))) {
				using (var connection = new SqliteConnection(connectionString)) {
					connection.Open();
					action(connection);
				}
			}
		}

		public async Task ExecuteLockedAsync (Action<SqliteConnection> action, bool exclusive = false) {
			using (var lease = await gate.LockAsync(default(TimeSpan))) {
				using (var connection = new SqliteConnection(connectionString)) {
					connection.Open();
					action(connection);
				}
			}
		}

		public async Task<TResult> QueryLockedAsync<TResult> (Func<SqliteConnection, TResult> func, bool exclusive = false) {
			using (var lease = await gate.LockAsync(default(TimeSpan))) {
				using (var connection = new SqliteConnection(connectionString)) {
					connection.Open();
					return func(connection);
				}
			}
		}
	}
}
