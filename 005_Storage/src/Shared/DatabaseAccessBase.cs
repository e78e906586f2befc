namespace Shared
{
    /// <summary>
    /// Base of the classes that read and write the database through an <see cref="Storage.SqliteDatabase"/>.
    /// </summary>
    public abstract class DatabaseAccessBase
    {
    }
}
