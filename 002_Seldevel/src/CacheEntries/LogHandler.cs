namespace CacheEntries
{
    public delegate void LogHandler(string message, object[] args);
}
