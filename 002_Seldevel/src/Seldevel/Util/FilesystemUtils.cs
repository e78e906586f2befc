using System;
using System.Globalization;

namespace Seldevel.Util
{
  /// <summary>File system helpers for the diagnostic probes.</summary>
  public static class FilesystemUtils
  {
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

    /// <summary>
    /// A byte count in the largest binary unit that keeps it at least 1 (1024 steps), rounded to the given number of
    /// decimals, with the separator between the number and the unit.
    /// </summary>
    public static string BytesAsString(long bytes, int decimals, string separator)
    {
      double value = Math.Abs((double)bytes);
      int unit = 0;
      while (value >= 1024 && unit < Units.Length - 1)
      {
        value /= 1024;
        unit++;
      }
      if (bytes < 0)
        value = -value;
      string number = Math.Round(value, Math.Max(0, decimals)).ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture);
      return number + (separator ?? string.Empty) + Units[unit];
    }
  }
}
