using System;
using System.Globalization;

namespace CacheEntries
{
    /// <summary>
    /// The latency values of a sample and the special values that stand for no latency.
    /// A real latency is zero or more milliseconds; the specials are negative.
    /// </summary>
    public static class FloatComparer
    {
        /// <summary>The packet was lost (no reply in time).</summary>
        public const float Lo = -1f;
        /// <summary>The host does not take part in the sample (not on its route, or no data).</summary>
        public const float LP = -2f;
        /// <summary>A gap: the trace was not running before this sample.</summary>
        public const float LQ = -3f;
        /// <summary>Legacy file value: an error reply; read as lost.</summary>
        public const float Lq = -4f;
        /// <summary>Legacy file value: unreachable; read as lost.</summary>
        public const float Lp = -5f;

        public const float NoValue = LP;
        public const float MissingValue = LP;
        public const float MissingLatency = LP;
        public const float GapValue = LQ;
        /// <summary>The storage's name for the gap value (the values of the window sample stored before a sample that follows a gap).</summary>
        public const float LostValue = LQ;
        public const float NaN = float.NaN;

        public static bool IsNaN(float value)
        {
            return float.IsNaN(value);
        }

        /// <summary>Lost packet.</summary>
        public static bool A(float value)
        {
            return value == Lo || value == Lq || value == Lp;
        }

        /// <summary>No reply: lost, or nothing measured.</summary>
        public static bool B(float value)
        {
            return float.IsNaN(value) || A(value);
        }

        /// <summary>Any special value (no real latency).</summary>
        public static bool C(float value)
        {
            return value < 0;
        }

        /// <summary>No value stored for the hop.</summary>
        public static bool c(float value)
        {
            return float.IsNaN(value) || value == LP;
        }

        /// <summary>A lost packet counts as over any latency threshold.</summary>
        public static bool IsOver(float value)
        {
            return A(value);
        }

        /// <summary>No usable figure (nothing measured).</summary>
        public static bool IsError(float value)
        {
            return float.IsNaN(value) || value == LP || value == LQ;
        }

        /// <summary>The hop did not answer but the trace went past it.</summary>
        public static bool IsSuccessPrediction(float value)
        {
            return value == LP;
        }

        public static bool IsEqual(float a, float b, float tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        public static bool IsEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>A latency with the given decimals; a lost packet as lostText; no value as empty.</summary>
        public static string Format(float value, int decimals, string lostText, IFormatProvider provider)
        {
            if (float.IsNaN(value))
            {
                return string.Empty;
            }
            if (value >= 0)
            {
                return value.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), provider ?? CultureInfo.CurrentCulture);
            }
            if (A(value))
            {
                return lostText ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
