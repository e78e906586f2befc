using System.Data;
using Localization;
using Microsoft.Data.Sqlite;

namespace Storage
{
    /// <summary>
    /// Deletes a database's sample sets before a revision (<see cref="SqliteDatabase.PruneBeforeAsync"/>):
    /// <see cref="c"/> is the database's version, <see cref="D"/> the revision.
    /// </summary>
    public class StoreRecord : StoreBase
    {
        private SqliteParameter version;
        private SqliteParameter revision;

        protected override string BuildCommandText() => StringTable.GetString788();

        protected override void BindParameters()
        {
            version = AddParameter(StringTable.GetString798(), DbType.Int64);
            revision = AddParameter(StringTable.GetString799(), DbType.Int64);
        }

        public SqliteParameter c() => version;

        public new SqliteParameter D() => revision;
    }

    /// <summary>
    /// Deletes a database's sample sets after a revision (<see cref="SqliteDatabase.PruneAfterAsync"/>).
    /// </summary>
    public class StoreRecordWriter : StoreRecord
    {
        protected override string BuildCommandText() => StringTable.GetString789();
    }

    /// <summary>Counts a database's sample sets (<see cref="SqliteDatabase.CountAsync"/>); <see cref="c"/> is the version.</summary>
    public class StoreRecordReader : StoreBase
    {
        private SqliteParameter version;

        protected override string BuildCommandText() => StringTable.GetString790();

        protected override void BindParameters()
        {
            version = AddParameter(StringTable.GetString798(), DbType.Int64);
        }

        public SqliteParameter c() => version;
    }

    /// <summary>
    /// Reads the catalogue's rows of session database files: id, file name, folder, start and end
    /// (unix ms), source (the session's id), size.
    /// </summary>
    public class FileRecord : StoreBase
    {
        protected override string BuildCommandText() => StringTable.GetString791();

        protected override void BindParameters()
        {
        }
    }

    /// <summary>Runs its command and returns the rows changed.</summary>
    public class InsertCommand : StoreBase
    {
        protected override string BuildCommandText() => StringTable.GetString792();

        protected override void BindParameters()
        {
        }
    }

    /// <summary>
    /// Saves a route of the session (<see cref="RecordStore.SaveSessionAsync"/>): <see cref="c"/> is
    /// the route's id, <see cref="D"/> its key (the same id as the model gives it); executed through <see cref="InsertCommand"/>.
    /// </summary>
    public class DbStatement : InsertCommand
    {
        private SqliteParameter id;
        private SqliteParameter key;

        protected override void BindParameters()
        {
            id = AddParameter(StringTable.GetString800(), DbType.Int64);
            key = AddParameter(StringTable.GetString801(), DbType.Int64);
        }

        public SqliteParameter c() => id;

        public new SqliteParameter D() => key;
    }
}
