using System;
using Seldevel.Utils;

namespace MagHubShared.Utils
{
    /// <summary>
    /// Hub messages carry times as unix milliseconds.
    /// </summary>
    public static class UnixTimeExtensions
    {
        public static DateTime FromUnixTime(this long milliseconds)
        {
            return DateTimeExtensions.FromUnixTime(milliseconds);
        }
    }
}
