/*
 * Stores alert definitions in SQLite: conditions, actions, alert configs that point to them by ID,
 * two kinds of alert binding (host mask, and session plus host), and an alert log. Each public
 * Save, Delete and Get method hands a lambda or a read method to the shared SqliteDatabase pool,
 * which passes in the SqliteConnection to use. Writes go through RunWriteAsync and reads through
 * RunAsync. The Upsert methods treat an ID of zero as a row not yet stored and write the new row
 * ID back into the object passed in. SaveComponentBundleAsync relies on that to save a condition
 * and its actions first and then record their IDs in the alert config. LoadAllCollectionsAsync
 * runs every reader on one connection to build an AlertConfigCollections.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts;
using Seldevel.Utils;

namespace Storage
{
    public partial class AlertRepository : Shared.DatabaseAccessBase
    {
        /// <summary>
        /// Source of every connection used here; each public method passes its work to this pool
        /// rather than opening a connection itself.
        /// </summary>
        private SqliteDatabase _pool;
        private System.Action<System.Exception> _onError;

        /// <summary>
        /// Both arguments are stored as given, and the pool must be ready before any method on this
        /// repository is called.
        /// </summary>
        public AlertRepository(SqliteDatabase pool, System.Action<System.Exception> onError)
        {
            _pool = pool;
            _onError = onError;
        }

        /// <summary>
        /// Save alert config
        /// </summary>
        public async Task<AlertComponentConfigBundle> SaveComponentBundleAsync(AlertComponentConfigBundle alertComponentConfigBundle)
        {
            // All steps run in one write call on the same connection. The condition and actions
            // are upserted first because a new one only gets its ID from its insert, and those IDs
            // are then copied into AlertConfig. Example: a new condition with ID 0 that is stored
            // as 7, plus actions with IDs 3 and 4, leave AlertConfig with ConditionID 7 and
            // ActionIDs [3, 4] before it is saved.
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertAlertCondition(alertComponentConfigBundle.ConditionConfig, connection);
                foreach (var action in alertComponentConfigBundle.ActionConfigs)
                {
                    UpsertAlertAction(action, connection);
                }
                alertComponentConfigBundle.AlertConfig.ConditionID = alertComponentConfigBundle.ConditionConfig.ID;
                alertComponentConfigBundle.AlertConfig.ActionIDs = alertComponentConfigBundle.ActionConfigs.Select(c => c.ID).ToList();
                UpsertAlertConfig(alertComponentConfigBundle.AlertConfig, connection);
                // The work inside is synchronous, so the lambda only returns a completed task.
                return Task.CompletedTask;
            });

            // Returns the same bundle instance the caller passed in, now holding the IDs assigned
            // during the write.
            return alertComponentConfigBundle;
        }

        /// <summary>
        /// Runs UpsertHostMaskBinding in its own write call; call the Upsert method directly to
        /// combine it with other writes on one connection.
        /// </summary>
        public async Task SaveHostMaskBindingAsync(HostMaskAlertBinding hostMaskAlertBinding)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertHostMaskBinding(hostMaskAlertBinding, connection);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// ID 0 marks a binding not yet stored. That case uses the first command text with no ID
        /// parameter and writes the new ID back afterwards. Any other ID selects the second command
        /// text, bound with that ID. The caller supplies the connection, as the Save wrapper does
        /// from inside RunWriteAsync.
        /// </summary>
        public void UpsertHostMaskBinding(HostMaskAlertBinding hostMaskAlertBinding, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                if (hostMaskAlertBinding.ID == 0)
                {
                    command.CommandText = StringTable.GetText16();
                }
                else
                {
                    command.CommandText = StringTable.GetText17();
                    command.Parameters.AddWithValue(StringTable.GetText18(), hostMaskAlertBinding.ID);
                }
                command.Parameters.AddWithValue(StringTable.GetText19(), hostMaskAlertBinding.AlertID);
                // The mask is stored as its ToString text, and ReadHostMaskBindings hands that
                // same text to the parser call, so the two formats must stay in step.
                command.Parameters.AddWithValue(StringTable.GetText20(), hostMaskAlertBinding.IPMask.ToString());
                command.ExecuteNonQuery();
                // The ID check below still sees 0 for a new binding, because ID has not been
                // changed yet at this point.
                command.Parameters.Clear();

                if (hostMaskAlertBinding.ID == 0)
                {
                    // The new ID is read from the connection right after the command runs, so no
                    // other insert may run on this connection in between.
                    hostMaskAlertBinding.ID = SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
                }
            }
        }

        /// <summary>
        /// Runs UpsertSessionHostBinding in its own write call on a connection from the pool.
        /// </summary>
        public async Task SaveSessionHostBindingAsync(SessionHostAlertBinding sessionHostAlertBinding)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertSessionHostBinding(sessionHostAlertBinding, connection);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Follows the same ID-zero rule as UpsertHostMaskBinding, binding the session ID and host
        /// ID in addition to the alert ID.
        /// </summary>
        public void UpsertSessionHostBinding(SessionHostAlertBinding sessionHostAlertBinding, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                if (sessionHostAlertBinding.ID == 0)
                {
                    command.CommandText = StringTable.GetText21();
                }
                else
                {
                    command.CommandText = StringTable.GetText22();
                    command.Parameters.AddWithValue(StringTable.GetText18(), sessionHostAlertBinding.ID);
                }
                command.Parameters.AddWithValue(StringTable.GetText19(), sessionHostAlertBinding.AlertID);
                command.Parameters.AddWithValue(StringTable.GetText14(), sessionHostAlertBinding.SessionID);
                command.Parameters.AddWithValue(StringTable.GetText23(), sessionHostAlertBinding.HostID);
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                if (sessionHostAlertBinding.ID == 0)
                {
                    // Only the insert path assigns an ID, so an object saved again later takes the
                    // nonzero branch and runs the second command text.
                    sessionHostAlertBinding.ID = SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
                }
            }
        }

        /// <summary>
        /// Save alert, without affecting actions and condition
        /// </summary>
        public async Task SaveAlertConfigAsync(AlertConfig alertConfig)
        {
            // Writes only the alert config row. ConditionID and ActionIDs are stored as they stand
            // on the object, so they must already hold the IDs of saved rows.
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertAlertConfig(alertConfig, connection);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Runs a query bound with the config's ID and returns false at once if it yields any row.
        /// Otherwise it reuses the same command with a second text, adds the name, condition ID and
        /// joined action IDs next to the ID that is still bound, executes it and returns true.
        /// UpsertAlertConfig stops when this returns true and runs its own ID-bound command only
        /// when it returns false.
        /// </summary>
        private bool AlertConfigIDExists(AlertConfig alertConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText24();
                command.Parameters.AddWithValue(StringTable.GetText18(), alertConfig.ID);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        return false;
                    }
                }

                command.CommandText = StringTable.GetText25();
                command.Parameters.AddWithValue(StringTable.GetText26(), alertConfig.Name);
                command.Parameters.AddWithValue(StringTable.GetText27(), alertConfig.ConditionID);
                // Action IDs are joined into one string. ReadAlertConfigs splits that string on
                // commas and drops empty parts, so the separator used here must agree with that.
                command.Parameters.AddWithValue(StringTable.GetText28(), string.Join(StringTable.GetText29(), alertConfig.ActionIDs));
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                return true;
            }
        }

        /// <summary>
        /// An ID of 0 takes the first command text and receives its new ID afterwards. A nonzero ID
        /// goes through AlertConfigIDExists first: if that returns true, this method returns with
        /// nothing more done; otherwise the second command text runs, bound with the ID.
        /// </summary>
        public void UpsertAlertConfig(AlertConfig alertConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                if (alertConfig.ID == 0)
                {
                    command.CommandText = StringTable.GetText30();
                }
                else
                {
                    if (AlertConfigIDExists(alertConfig, connection))
                    {
                        return;
                    }
                    command.CommandText = StringTable.GetText31();
                    command.Parameters.AddWithValue(StringTable.GetText18(), alertConfig.ID);
                }
                command.Parameters.AddWithValue(StringTable.GetText26(), alertConfig.Name);
                command.Parameters.AddWithValue(StringTable.GetText27(), alertConfig.ConditionID);
                // Example: ActionIDs [3, 4] are stored as one joined string. An empty list becomes
                // an empty string, which reads back as no actions.
                command.Parameters.AddWithValue(StringTable.GetText28(), string.Join(StringTable.GetText29(), alertConfig.ActionIDs));
                command.ExecuteNonQuery();
                command.Parameters.Clear();

                if (alertConfig.ID == 0)
                {
                    // Only the ID-zero path sets the ID, which lets SaveComponentBundleAsync and
                    // later saves see the row as already stored.
                    alertConfig.ID = SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
                }
            }
        }

        /// <summary>
        /// Save alert action
        /// </summary>
        public async Task SaveAlertActionAsync(AlertActionConfig alertActionConfig)
        {
            // Runs UpsertAlertAction in its own write call on a connection from the pool.
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertAlertAction(alertActionConfig, connection);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Queries by the action's ID and returns false if any row comes back. Otherwise it clears
        /// the parameters and runs a second command bound with the ID, name, config JSON, action
        /// type and state-trigger value, then returns true; in that case UpsertAlertAction does
        /// nothing further. Unlike the alert and condition variants, the ID is bound again
        /// explicitly after the clear.
        /// </summary>
        private bool AlertActionIDExists(AlertActionConfig alertActionConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText32();
                command.Parameters.AddWithValue(StringTable.GetText18(), alertActionConfig.ID);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        return false;
                    }
                }

                command.Parameters.Clear();
                command.CommandText = StringTable.GetText33();
                command.Parameters.AddWithValue(StringTable.GetText18(), alertActionConfig.ID);
                command.Parameters.AddWithValue(StringTable.GetText26(), alertActionConfig.Name);
                // ConfigData is stored as JSON text from ToString, and ReadAlertActions parses it
                // back with JObject.Parse.
                command.Parameters.AddWithValue(StringTable.GetText34(), alertActionConfig.ConfigData.ToString());
                command.Parameters.AddWithValue(StringTable.GetText35(), alertActionConfig.ActionType);
                // The trigger is stored by its Value. ReadAlertActions reads that column as a
                // 16-bit integer and maps it back through Enumeration.FromValueOrFirst.
                command.Parameters.AddWithValue(StringTable.GetText36(), alertActionConfig.StateTrigger.Value);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                return true;
            }
        }

        /// <summary>
        /// Uses the same ID-zero scheme as UpsertAlertConfig, with AlertActionIDExists deciding
        /// whether the nonzero branch goes on to run the second command text.
        /// </summary>
        public void UpsertAlertAction(AlertActionConfig alertActionConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                if (alertActionConfig.ID == 0)
                {
                    command.CommandText = StringTable.GetText37();
                }
                else
                {
                    if (AlertActionIDExists(alertActionConfig, connection))
                    {
                        return;
                    }
                    command.CommandText = StringTable.GetText38();
                    command.Parameters.AddWithValue(StringTable.GetText18(), alertActionConfig.ID);
                }
                command.Parameters.AddWithValue(StringTable.GetText26(), alertActionConfig.Name);
                command.Parameters.AddWithValue(StringTable.GetText34(), alertActionConfig.ConfigData.ToString());
                command.Parameters.AddWithValue(StringTable.GetText35(), alertActionConfig.ActionType);
                command.Parameters.AddWithValue(StringTable.GetText36(), alertActionConfig.StateTrigger.Value);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                if (alertActionConfig.ID == 0)
                {
                    // Written back only on the insert path; SaveComponentBundleAsync reads these
                    // IDs right after this call to build AlertConfig.ActionIDs.
                    alertActionConfig.ID = SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
                }
            }
        }

        /// <summary>
        /// Save alert condition
        /// </summary>
        public async Task SaveAlertConditionAsync(AlertConditionConfig alertConditionConfig)
        {
            // Runs UpsertAlertCondition in its own write call on a connection from the pool.
            await this._pool.RunWriteAsync(connection =>
            {
                UpsertAlertCondition(alertConditionConfig, connection);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Queries by the condition's ID and returns false on any row. Otherwise it runs the same
        /// command text that UpsertAlertCondition uses for a new condition, binding the name, JSON
        /// config and condition type next to the ID already bound, and returns true.
        /// </summary>
        private bool ConditionIDExists(AlertConditionConfig alertConditionConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText39();
                command.Parameters.AddWithValue(StringTable.GetText18(), alertConditionConfig.ID);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        return false;
                    }
                }

                command.CommandText = StringTable.GetText40();
                command.Parameters.AddWithValue(StringTable.GetText26(), alertConditionConfig.Name);
                command.Parameters.AddWithValue(StringTable.GetText34(), alertConditionConfig.ConfigData.ToString());
                command.Parameters.AddWithValue(StringTable.GetText41(), alertConditionConfig.ConditionType);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                return true;
            }
        }

        /// <summary>
        /// A new condition with ID 0 uses the text that ConditionIDExists also uses. A nonzero ID
        /// runs the second text only when ConditionIDExists returns false.
        /// </summary>
        public void UpsertAlertCondition(AlertConditionConfig alertConditionConfig, SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                if (alertConditionConfig.ID == 0)
                {
                    command.CommandText = StringTable.GetText40();
                }
                else
                {
                    if (ConditionIDExists(alertConditionConfig, connection))
                    {
                        return;
                    }
                    command.CommandText = StringTable.GetText42();
                    command.Parameters.AddWithValue(StringTable.GetText18(), alertConditionConfig.ID);
                }
                command.Parameters.AddWithValue(StringTable.GetText26(), alertConditionConfig.Name);
                command.Parameters.AddWithValue(StringTable.GetText34(), alertConditionConfig.ConfigData.ToString());
                command.Parameters.AddWithValue(StringTable.GetText41(), alertConditionConfig.ConditionType);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                if (alertConditionConfig.ID == 0)
                {
                    // SaveComponentBundleAsync reads this ID straight after the call to set
                    // AlertConfig.ConditionID.
                    alertConditionConfig.ID = SqliteConnectionExtensions.GetLastInsertRowIdAsInt32(connection);
                }
            }
        }

        /// <summary>
        /// Each delete method binds its string argument to the same ID parameter name and runs one
        /// command in its own write call. The argument is passed as text, not converted to a number
        /// first.
        /// </summary>
        public async Task DeleteHostMaskBindingsAsync(string ID)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString382();
                    command.Parameters.AddWithValue(StringTable.GetText18(), ID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
                return Task.CompletedTask;
            });
        }

        public async Task DeleteSessionHostBindingsAsync(string ID)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString383();
                    command.Parameters.AddWithValue(StringTable.GetText18(), ID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
                return Task.CompletedTask;
            });
        }

        public async Task DeleteAlertConfigsAsync(string ID)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString384();
                    command.Parameters.AddWithValue(StringTable.GetText18(), ID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
                return Task.CompletedTask;
            });
        }

        public async Task DeleteAlertActionsAsync(string ID)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString385();
                    command.Parameters.AddWithValue(StringTable.GetText18(), ID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
                return Task.CompletedTask;
            });
        }

        public async Task DeleteAlertConditionsAsync(string ID)
        {
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString386();
                    command.Parameters.AddWithValue(StringTable.GetText18(), ID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Reads go through RunAsync rather than RunWriteAsync, and the read method receives the
        /// connection directly.
        /// </summary>
        public async Task<IEnumerable<HostMaskAlertBinding>> GetHostMaskBindingsAsync()
        {
            return await this._pool.RunAsync<IEnumerable<HostMaskAlertBinding>>(ReadHostMaskBindings);
        }

        /// <summary>
        /// Rows are copied into a List before the reader and command are disposed, so the returned
        /// sequence stays valid after the connection is released. The work is synchronous and is
        /// wrapped in Task.FromResult.
        /// </summary>
        private Task<IEnumerable<HostMaskAlertBinding>> ReadHostMaskBindings(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText43();
                using (var reader = command.ExecuteReader())
                {
                    // The ordinal named avatarsOrdinal supplies the binding's ID column.
                    var avatarsOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var alertIDOrdinal = reader.GetOrdinal(StringTable.GetText45());
                    var ipMaskOrdinal = reader.GetOrdinal(StringTable.GetText46());

                    var result = new List<HostMaskAlertBinding>();
                    while (reader.Read())
                    {
                        var hostMaskAlertBinding = new HostMaskAlertBinding();
                        hostMaskAlertBinding.ID = reader.GetInt32(avatarsOrdinal);
                        hostMaskAlertBinding.AlertID = reader.GetInt32(alertIDOrdinal);
                        // The column holds the text that UpsertHostMaskBinding stored with
                        // ToString, and the parser call's result is assigned to IPMask.
                        hostMaskAlertBinding.IPMask = global::A.IpMaskParser.A(reader.GetString(ipMaskOrdinal));
                        result.Add(hostMaskAlertBinding);
                    }
                    return Task.FromResult<IEnumerable<HostMaskAlertBinding>>(result);
                }
            }
        }

        public async Task<IEnumerable<SessionHostAlertBinding>> GetSessionHostBindingsAsync()
        {
            return await this._pool.RunAsync<IEnumerable<SessionHostAlertBinding>>(ReadSessionHostBindings);
        }

        /// <summary>
        /// Follows the same pattern as ReadHostMaskBindings. SessionID is read as a string, and the
        /// other three columns as 32-bit integers.
        /// </summary>
        private Task<IEnumerable<SessionHostAlertBinding>> ReadSessionHostBindings(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText47();
                using (var reader = command.ExecuteReader())
                {
                    var avatarsOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var alertIDOrdinal = reader.GetOrdinal(StringTable.GetText45());
                    var sessionIDOrdinal = reader.GetOrdinal(StringTable.GetText48());
                    var hostIDOrdinal = reader.GetOrdinal(StringTable.GetText49());

                    var result = new List<SessionHostAlertBinding>();
                    while (reader.Read())
                    {
                        var sessionHostAlertBinding = new SessionHostAlertBinding();
                        sessionHostAlertBinding.ID = reader.GetInt32(avatarsOrdinal);
                        sessionHostAlertBinding.AlertID = reader.GetInt32(alertIDOrdinal);
                        sessionHostAlertBinding.SessionID = reader.GetString(sessionIDOrdinal);
                        sessionHostAlertBinding.HostID = reader.GetInt32(hostIDOrdinal);
                        result.Add(sessionHostAlertBinding);
                    }
                    return Task.FromResult<IEnumerable<SessionHostAlertBinding>>(result);
                }
            }
        }

        public async Task<IEnumerable<AlertConfig>> GetAlertConfigsAsync()
        {
            return await this._pool.RunAsync<IEnumerable<AlertConfig>>(ReadAlertConfigs);
        }

        /// <summary>
        /// Builds AlertConfig objects, restoring action IDs from the joined string column that
        /// UpsertAlertConfig writes.
        /// </summary>
        private Task<IEnumerable<AlertConfig>> ReadAlertConfigs(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText50();
                using (var reader = command.ExecuteReader())
                {
                    var idOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var nameOrdinal = reader.GetOrdinal(StringTable.GetText51());
                    var conditionIDOrdinal = reader.GetOrdinal(StringTable.GetText52());
                    var actionsOrdinal = reader.GetOrdinal(StringTable.GetText53());

                    var configs = new List<AlertConfig>();
                    while (reader.Read())
                    {
                        var alert = new AlertConfig();
                        alert.ID = reader.GetInt32(idOrdinal);
                        alert.Name = reader.GetString(nameOrdinal);
                        alert.ConditionID = reader.GetInt32(conditionIDOrdinal);
                        // Example: "3,4" yields [3, 4], and "3,,4" also yields [3, 4] because
                        // empty parts are dropped. An empty string adds nothing. A non-numeric
                        // part makes int.Parse throw, which ends the whole read.
                        alert.ActionIDs.AddRange(reader.GetString(actionsOrdinal).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
                        configs.Add(alert);
                    }
                    return Task.FromResult<IEnumerable<AlertConfig>>(configs);
                }
            }
        }

        public async Task<IEnumerable<AlertConditionConfig>> GetAlertConditionsAsync()
        {
            return await this._pool.RunAsync<IEnumerable<AlertConditionConfig>>(ReadAlertConditions);
        }

        /// <summary>
        /// Each row's config column must hold a JSON object, because JObject.Parse throws on
        /// anything else and that fails the whole read.
        /// </summary>
        private Task<IEnumerable<AlertConditionConfig>> ReadAlertConditions(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText54();
                using (var reader = command.ExecuteReader())
                {
                    var idOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var nameOrdinal = reader.GetOrdinal(StringTable.GetText51());
                    var configdataOrdinal = reader.GetOrdinal(StringTable.GetText55());
                    var conditiontypeOrdinal = reader.GetOrdinal(StringTable.GetText56());
                    var configs = new List<AlertConditionConfig>();
                    while (reader.Read())
                    {
                        var config = new AlertConditionConfig();
                        config.Name = reader.GetString(nameOrdinal);
                        config.ConfigData = JObject.Parse(reader.GetString(configdataOrdinal));
                        config.ConditionType = reader.GetString(conditiontypeOrdinal);
                        config.ID = reader.GetInt32(idOrdinal);
                        configs.Add(config);
                    }
                    return Task.FromResult<IEnumerable<AlertConditionConfig>>(configs);
                }
            }
        }

        public async Task<IEnumerable<AlertActionConfig>> GetAlertActionsAsync()
        {
            return await this._pool.RunAsync<IEnumerable<AlertActionConfig>>(ReadAlertActions);
        }

        /// <summary>
        /// Works like ReadAlertConditions, plus a state trigger that is read as a 16-bit integer
        /// and mapped through Enumeration.FromValueOrFirst.
        /// </summary>
        private Task<IEnumerable<AlertActionConfig>> ReadAlertActions(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText57();
                using (var reader = command.ExecuteReader())
                {
                    var idOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var nameOrdinal = reader.GetOrdinal(StringTable.GetText51());
                    var configdataOrdinal = reader.GetOrdinal(StringTable.GetText55());
                    var actiontypeOrdinal = reader.GetOrdinal(StringTable.GetText58());
                    var statetriggerOrdinal = reader.GetOrdinal(StringTable.GetText59());

                    var configs = new List<AlertActionConfig>();
                    while (reader.Read())
                    {
                        var config = new AlertActionConfig();
                        config.ID = reader.GetInt32(idOrdinal);
                        config.Name = reader.GetString(nameOrdinal);
                        config.ConfigData = JObject.Parse(reader.GetString(configdataOrdinal));
                        config.ActionType = reader.GetString(actiontypeOrdinal);
                        config.StateTrigger = Enumeration.FromValueOrFirst<ConditionStateTrigger>(reader.GetInt16(statetriggerOrdinal));
                        configs.Add(config);
                    }
                    return Task.FromResult<IEnumerable<AlertActionConfig>>(configs);
                }
            }
        }

        /// <summary>
        /// Returns every binding, config, condition and action from one RunAsync call, so all the
        /// readers share one connection.
        /// </summary>
        public async Task<AlertConfigCollections> LoadAlertConfigCollectionsAsync()
        {
            return await this._pool.RunAsync<AlertConfigCollections>(LoadAllCollectionsAsync);
        }

        /// <summary>
        /// Runs two commands in one write call. The first stores the entry with bound parameters.
        /// The second takes maxLogEntries in its text and runs with no parameters. The elapsed time
        /// of the whole awaited write, including any wait on the pool, is then printed to the
        /// console.
        /// </summary>
        public async Task InsertAlertLogEntryAsync(AlertLogEntry alertLogEntry, int maxLogEntries)
        {
            Stopwatch sw = Stopwatch.StartNew();
            await this._pool.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString387();
                    command.Parameters.AddWithValue(StringTable.GetText19(), alertLogEntry.AlertID);
                    command.Parameters.AddWithValue(StringTable.GetString388(), alertLogEntry.AlertActionID);
                    command.Parameters.AddWithValue(StringTable.GetString389(), alertLogEntry.AlertActionType);
                    command.Parameters.AddWithValue(StringTable.GetString390(), alertLogEntry.AlertConditionID);
                    command.Parameters.AddWithValue(StringTable.GetText14(), alertLogEntry.SessionID);
                    command.Parameters.AddWithValue(StringTable.GetText23(), alertLogEntry.HostID);
                    // Timestamp is stored as Unix time; ReadAlertLogEntries reads it with GetInt64
                    // and converts it back with FromUnixTime.
                    command.Parameters.AddWithValue(StringTable.GetText368(), alertLogEntry.Timestamp.ToUnixTime());
                    command.Parameters.AddWithValue(StringTable.GetString391(), alertLogEntry.ConditionState);
                    // A null description is stored as an empty string, which keeps
                    // ReadAlertLogEntries working because it reads this column with GetString.
                    command.Parameters.AddWithValue(StringTable.GetString392(), alertLogEntry.ActionDesc ?? String.Empty);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();

                    // maxLogEntries goes into the SQL text through string.Format rather than as a
                    // bound parameter, and the parameters were cleared before this command runs.
                    command.CommandText = string.Format(StringTable.GetString393(), maxLogEntries);
                    command.ExecuteNonQuery();
                }
                return Task.CompletedTask;
            });
            sw.Stop();
            System.Console.WriteLine(StringTable.GetString394(), sw.ElapsedMilliseconds);
        }

        public async Task<IEnumerable<AlertLogEntry>> GetAlertLogEntriesAsync()
        {
            return await this._pool.RunAsync<IEnumerable<AlertLogEntry>>(ReadAlertLogEntries);
        }

        public Task AttachActionIds(AlertConfigCollections collections, IEnumerable<int> actionIds)
        {
            return Task.CompletedTask;
        }

        private Task<IEnumerable<AlertLogEntry>> ReadAlertLogEntries(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetText60();
                using (var reader = command.ExecuteReader())
                {
                    var IDOrdinal = reader.GetOrdinal(StringTable.GetText44());
                    var alertIDOrdinal = reader.GetOrdinal(StringTable.GetText45());
                    var alertActionIDOrdinal = reader.GetOrdinal(StringTable.GetText61());
                    var alertActionTypeOrdinal = reader.GetOrdinal(StringTable.GetText62());
                    var alertConditionIDOrdinal = reader.GetOrdinal(StringTable.GetText63());
                    var sessionIDOrdinal = reader.GetOrdinal(StringTable.GetText48());
                    var hostIDOrdinal = reader.GetOrdinal(StringTable.GetText49());
                    var timestampOrdinal = reader.GetOrdinal(StringTable.GetText64());
                    var conditionStateOrdinal = reader.GetOrdinal(StringTable.GetText65());
                    var actionDescOrdinal = reader.GetOrdinal(StringTable.GetText66());

                    var results = new List<AlertLogEntry>();
                    while (reader.Read())
                    {
                        // ConditionState is cast straight from the stored integer, so the stored
                        // values must match ConditionTriggeredState's numeric values.
                        AlertLogEntry entry = new AlertLogEntry
                        {
                            AlertID = reader.GetInt32(alertIDOrdinal),
                            AlertActionID = reader.GetInt32(alertActionIDOrdinal),
                            AlertActionType = reader.GetString(alertActionTypeOrdinal),
                            AlertConditionID = reader.GetInt32(alertConditionIDOrdinal),
                            SessionID = reader.GetString(sessionIDOrdinal),
                            HostID = reader.GetInt32(hostIDOrdinal),
                            Timestamp = reader.GetInt64(timestampOrdinal).FromUnixTime(),
                            ConditionState = (ConditionTriggeredState)reader.GetInt32(conditionStateOrdinal),
                            ActionDesc = reader.GetString(actionDescOrdinal),
                        };
                        results.Add(entry);
                    }
                    return Task.FromResult<IEnumerable<AlertLogEntry>>(results);
                }
            }
        }


        /// <summary>
        /// Awaits each reader in turn on the one connection passed in by RunAsync. The readers
        /// finish synchronously, so the reads run one after another.
        /// </summary>
        private async Task<AlertConfigCollections> LoadAllCollectionsAsync(SqliteConnection connection)
        {
            var alertConfigCollections = new AlertConfigCollections();
            var hostMaskAlertBindings = alertConfigCollections.HostMaskAlertBindings;
            // The result of AddRange is assigned back to the property, since the collection is
            // replaced rather than changed in place.
            alertConfigCollections.HostMaskAlertBindings = hostMaskAlertBindings.AddRange((await ReadHostMaskBindings(connection)));

            (await ReadSessionHostBindings(connection)).ToList().ForEach(c => {
                // Groups bindings by SessionID. The first binding for a session creates a one-item
                // ImmutableList, and each later one replaces it with a list that has the binding
                // appended. Example: two bindings for session "s1" end up as one key holding a
                // list of both.
                alertConfigCollections.SessionHostAlertBindings.AddOrUpdate(c.SessionID,
                    (string id) => { return ImmutableList.Create<SessionHostAlertBinding>(c); },
                    (string id, ImmutableList<SessionHostAlertBinding> values) => { return values.Add(c); });
            });

            (await ReadAlertConfigs(connection)).ToList().ForEach(c => alertConfigCollections.AlertConfigs[c.ID] = c);
            (await ReadAlertConditions(connection)).ToList().ForEach(c => alertConfigCollections.ConditionConfigs[c.ID] = c);
            (await ReadAlertActions(connection)).ToList().ForEach(c => alertConfigCollections.ActionsConfigs[c.ID] = c);

            // The config, condition and action dictionaries are filled by ID through the indexer,
            // so a repeated ID keeps the last row read.
            return alertConfigCollections;
        }
    }
}
