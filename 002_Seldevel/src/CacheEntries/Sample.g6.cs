using Seldevel.Utils;

namespace CacheEntries
{
    /// <summary>
    /// A sample received from a hub: whether it came from a remote collector, and its time as the hub sent it
    /// (Unix milliseconds).
    /// </summary>
    public partial class Sample
    {
        /// <summary>The sample was received from a remote collector rather than traced here.</summary>
        public bool IsFromRemote { get; private set; }

        /// <summary>The sample time in Unix milliseconds as received (0 when local).</summary>
        public long UnixTime { get; private set; }

        public void SetFromRemote(bool fromRemote)
        {
            IsFromRemote = fromRemote;
        }

        /// <summary>Sets the time from Unix milliseconds (keeps the value it was given).</summary>
        public void SetUnixTime(long unixMilliseconds)
        {
            UnixTime = unixMilliseconds;
            Time = unixMilliseconds.FromUnixTime();
        }
    }
}
