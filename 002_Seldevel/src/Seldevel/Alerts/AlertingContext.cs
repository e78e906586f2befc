using System.IO;
using System.Linq;

namespace Seldevel.Alerts
{
    /// <summary>What the alert actions share about the files they write.</summary>
    public static class AlertingContext
    {
        /// <summary>The characters a file name an action makes may not hold (on any of the platforms the files are read on).</summary>
        public static readonly char[] IllegalFileNameCharacters =
            Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();
    }
}
