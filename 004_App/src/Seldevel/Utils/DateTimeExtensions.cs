namespace Seldevel.Utils
{
  using System;
  using System.Globalization;

  public static class DateTimeExtensions
  {
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime SpecifyKind(this DateTime dt, DateTimeKind kind)
    {
      return new DateTime(dt.Ticks, kind);
    }

    /// <summary>
    /// Ensures that DateTime has given DateTimeKind. If DateTime has different kind, value is converted.
    /// </summary>
    /// <exception cref="Exception"></exception>
    public static DateTime EnsureKind(this DateTime dt, DateTimeKind kind)
    {
      if (kind == DateTimeKind.Unspecified)
      {
        throw new("Specyfing unspecified DateTimeKind is illegal.");
      }

      if (dt.Kind == kind)
      {
        return dt;
      }

      if (dt.Kind == DateTimeKind.Unspecified)
      {
        return new DateTime(dt.Ticks, kind);
      }

      return kind switch
      {
        DateTimeKind.Utc => dt.ToUniversalTime(),
        DateTimeKind.Local => dt.ToLocalTime(),
        _ => dt,
      };
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks capped at whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:05:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime FloorToWholePeriod(this DateTime dt, TimeSpan period)
    {
      return dt.FloorToWholePeriod(period.Ticks);
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks capped at whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:05:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime FloorToWholePeriod(this DateTime dt, long period)
    {
      if (period == 0)
      {
        return dt;
      }

      return new DateTime(dt.Ticks / period * period, dt.Kind);
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks raised to top of whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:10:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime CeilToWholePeriod(this DateTime dt, TimeSpan period)
    {
      return dt.CeilToWholePeriod(period.Ticks);
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks raised to top of whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:10:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime CeilToWholePeriod(this DateTime dt, long period)
    {
      if (period == 0)
      {
        return dt;
      }

      long ceiled = dt.Ticks / period * period;
      if (ceiled < dt.Ticks)
      {
        ceiled += period;
      }

      return new DateTime(ceiled, dt.Kind);
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks set to whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:05:00.</example>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:08:00 will return 01.01.2010 14:10:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime RoundToWholePeriod(this DateTime dt, TimeSpan period)
    {
      return dt.RoundToWholePeriod(period.Ticks);
    }

    /// <summary>
    /// Returns new instance of DateTime with ticks set to whole period.
    /// </summary>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:07:00 will return 01.01.2010 14:05:00.</example>
    /// <example>For TimeSpan.FromMinutes(5) given 01.01.2010 14:08:00 will return 01.01.2010 14:10:00.</example>
    /// <param name="period">Period in ticks.</param>
    public static DateTime RoundToWholePeriod(this DateTime dt, long period)
    {
      if (period == 0)
      {
        return dt;
      }

      return new DateTime(Convert.ToInt64(Math.Round(dt.Ticks / (double)period) * period), dt.Kind);
    }

    #region unix timestamp
    /// <summary>
    /// Conversion to unix time stamp is only valid for UTC date times.
    /// </summary>
    public static long ToUnixTime(this DateTime dt)
    {
      return (long)(dt - DateTimeExtensions.Epoch).TotalMilliseconds;
    }

    /// <summary>
    /// Conversion to unix time stamp is only valid for UTC date times.
    /// </summary>
    public static long ToUnixTimeSeconds(this DateTime dt)
    {
      return (long)(dt - DateTimeExtensions.Epoch).TotalSeconds;
    }

    public static DateTime FromUnixTime(this long milliseconds)
    {
      return DateTimeExtensions.Epoch.AddMilliseconds(milliseconds);
    }
    #endregion

    #region ToStringInvariant
    public static string ToShortDateStringInvariant(this DateTime dateTime)
    {
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture);
    }

    public static string ToShortTimeStringInvariant(this DateTime dateTime)
    {
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, CultureInfo.InvariantCulture);
    }

    public static string ToLongDateStringInvariant(this DateTime dateTime)
    {
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.LongDatePattern, CultureInfo.InvariantCulture);
    }

    public static string ToLongTimeStringInvariant(this DateTime dateTime)
    {
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.LongTimePattern, CultureInfo.InvariantCulture);
    }

    public static string ToShortDateTimeString(this DateTime dateTime)
    {
      return dateTime.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern + "_" + DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
    }

    public static string ToShortDateTimeStringInvariant(this DateTime dateTime)
    {
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern + "_" + CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, CultureInfo.InvariantCulture);
    }

    public static string ToShortDateStringInvariantUtc(this DateTime dateTime)
    {
      dateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime.SpecifyKind(DateTimeKind.Utc);
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture);
    }

    public static string ToShortDateTimeStringInvariantUtc(this DateTime dateTime)
    {
      dateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime.SpecifyKind(DateTimeKind.Utc);
      return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern + "_" + CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern, CultureInfo.InvariantCulture);
    }
    #endregion

    public static DateTime AsSafeForSignalR(this DateTime dateTime)
    {
      if (dateTime == DateTime.MinValue)
      {
        return Epoch;
      }

      return dateTime;
    }
  }
}
