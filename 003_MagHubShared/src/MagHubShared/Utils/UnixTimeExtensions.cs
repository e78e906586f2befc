using System;
using Seldevel.Utils;

namespace MagHubShared.Utils
{
    /// <summary>
    /// Hub messages carry times as unix milliseconds. (The extension form, <c>ms.FromUnixTime()</c>,
    /// is Seldevel.Utils.DateTimeExtensions'; this one is called by name so the two don't clash.)
    /// </summary>
    public static class UnixTimeExtensions
    {
        public static DateTime FromHubTime(long milliseconds)
        {
            return DateTimeExtensions.FromUnixTime(milliseconds);
        }
    }
}
