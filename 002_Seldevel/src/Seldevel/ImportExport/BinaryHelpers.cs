using System;
using System.IO;
using App.Core;
using CacheEntries;

namespace Seldevel.ImportExport
{
    /// <summary>
    /// Value conversions of the trace file: strings and bare values (through
    /// App.Core.TypeCodeExtensions), times as OLE automation dates in the saving machine's local
    /// time (the metadata's TimeOffset, in minutes east of UTC, tells the reader how to get back
    /// to UTC), and latencies split into a whole part and a fraction in ten-thousandths.
    /// </summary>
    public static class BinaryHelpers
    {
        /// <summary>The whole value written for a position at which a host has no data.</summary>
        public static class Padding
        {
            public const short Gap = (short)FloatComparer.NoValue;
        }

        public static void WriteValue(BinaryWriter writer, object value)
        {
            writer.WriteValue(value);
        }

        /// <summary>Reads a string written by WriteValue.</summary>
        public static string A(BinaryReader reader)
        {
            return (string)reader.ReadValue(TypeCode.String);
        }

        /// <summary>A stored time (local time at the given offset) as a UTC time.</summary>
        public static DateTime A(double timestamp, int offsetMinutes)
        {
            DateTime local = DateTime.FromOADate(timestamp);
            return DateTime.SpecifyKind(local.AddMinutes(-offsetMinutes), DateTimeKind.Utc);
        }

        /// <summary>A time as stored: local time at the current offset from UTC.</summary>
        public static double ToTimestamp(DateTime time)
        {
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            DateTime local = utc + TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            return DateTime.SpecifyKind(local, DateTimeKind.Unspecified).ToOADate();
        }

        /// <summary>The whole milliseconds of a latency; a special (negative) value stays itself.</summary>
        public static short WholePart(float latency)
        {
            if (float.IsNaN(latency))
            {
                return Padding.Gap;
            }
            if (latency >= short.MaxValue)
            {
                return short.MaxValue;
            }
            return (short)Math.Floor(latency);
        }

        /// <summary>A stored whole value as a latency.</summary>
        public static float A(short whole)
        {
            return whole;
        }
    }
}
