using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceWindows
{
    /// <summary>
    /// Lets a repeated notice through at most once per interval (per title and subtitle), and forgets notices
    /// not seen for the expiry time, so a burst of the same error is written once.
    /// </summary>
    public class NoticeThrottle
    {
        private readonly object gate = new object();
        private readonly TimeSpan interval;
        private readonly TimeSpan expiry;
        private readonly Action<string, string> notify;
        private readonly Dictionary<(string, string), DateTime> lastShown = new Dictionary<(string, string), DateTime>();

        public NoticeThrottle(TimeSpan interval, TimeSpan expiry, Action<string, string> notify)
        {
            this.interval = interval;
            this.expiry = expiry;
            this.notify = notify;
        }

        /// <summary>Passes the notice on unless the same one passed less than the interval ago; true when passed.</summary>
        public bool a(string title, string subtitle)
        {
            var now = DateTime.UtcNow;
            var key = (title ?? string.Empty, subtitle ?? string.Empty);
            lock (gate)
            {
                foreach (var stale in lastShown.Where(pair => now - pair.Value > expiry).Select(pair => pair.Key).ToList())
                    lastShown.Remove(stale);
                if (lastShown.TryGetValue(key, out var shown) && now - shown < interval)
                    return false;
                lastShown[key] = now;
            }
            notify?.Invoke(title, subtitle);
            return true;
        }
    }
}
