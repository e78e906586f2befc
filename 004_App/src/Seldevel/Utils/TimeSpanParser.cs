/*
 * Turns a duration into a short readable string of a number and a localized unit, and parses such
 * a string back into a TimeSpan. Every display overload ends in the two-argument
 * TimeSpanToDisplay, which picks the largest of days, hours, minutes or seconds that the value
 * reaches at least twice, so 90 minutes stays 90 minutes. TimeSpanFromString takes a number with
 * an optional unit word, with or without a space between them, and reads only the first letter of
 * the unit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
namespace Seldevel.Utils
{
    public static class TimeSpanParser
    {
        public static string SecondsToDisplay(double seconds)
        {
            return TimeSpanToDisplay(TimeSpan.FromSeconds(seconds));
        }
        public static string ToDisplayString(this TimeSpan ts) { return TimeSpanToDisplay(ts); }
        public static String TimeSpanToDisplay(TimeSpan ts)
        {
            return TimeSpanToDisplay(ts, false);
        }
        /// <summary>
        /// With roundMinutes set, minutes and seconds are rounded to whole numbers, while days and
        /// hours always keep two decimals.
        /// </summary>
        public static String TimeSpanToDisplay(TimeSpan ts, bool roundMinutes)
        {
            if (ts == TimeSpan.Zero)
                return string.Empty;
            string unit;
            double time;
            // The test is strictly greater than two days, so exactly 48 hours shows as 48 hours;
            // negative durations fall through to the seconds branch.
            if (ts > TimeSpan.FromDays(2))
            {
                time = Math.Round(ts.TotalDays, 2);
                unit = Localization.Messages.GetLiteral36();
            }
            else if (ts >= TimeSpan.FromHours(2))
            {
                time = Math.Round(ts.TotalHours, 2);
                unit = Localization.Messages.GetLiteral37();
            }
            else if (ts >= TimeSpan.FromMinutes(2))
            {
                time = Math.Round(ts.TotalMinutes, roundMinutes ? 0 : 2);
                unit = Localization.Messages.GetLiteral38();
            }
            else
            {
                time = Math.Round(ts.TotalSeconds, roundMinutes ? 0 : 2);
                unit = Localization.Messages.GetLiteral39();
            }
            // The comparison runs after rounding, so 1.004 seconds counts as 1 and gets no
            // trailing literal; the number is formatted with the current culture.
            if (time == 1)
                return time + Localization.Messages.GetLiteral4() + unit;
            return time + Localization.Messages.GetLiteral4() + unit + Localization.Messages.GetLiteral40();
        }
        public static TimeSpan TimeSpanFromString(string value)
        {
            value = value.Trim();
            string[] spaceSplit = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (spaceSplit.Length == 0)   //then its empty
                return TimeSpan.Zero;
            string stringValue = spaceSplit[0];
            // A single token such as "1.5h" is split at its first letter: three non-letter
            // characters give "1.5" and "h".
            if (spaceSplit.Length == 1 && char.IsDigit(stringValue.First()) && char.IsLetter(stringValue.Last()))
            {
                //then theres no space between the value and the unit, and we have to split it like so.
                var i = stringValue.TakeWhile(c => !char.IsLetter(c)).Count();
                spaceSplit = new string[] { stringValue.Substring(0, i), stringValue.Substring(i, stringValue.Length - i) };
            }

            // Only the lowercased first letter counts, so "min", "minutes" and "ms" all mean
            // minutes; a missing or unknown unit means seconds.
            char unit = spaceSplit.Length > 1 ? spaceSplit[1].ToLower()[0] : 's';

            spaceSplit[0] = spaceSplit[0].Replace(',', '.'); //some machines can use , or . as decimal separator
            float val;
            // An unparseable number becomes 0, so bad input yields a zero duration and no
            // exception.
            if (!float.TryParse(spaceSplit[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                val = 0;
            TimeSpan result;
            switch (unit)
            {
                case 'd':
                    result = TimeSpan.FromDays(val);
                    break;
                case 'h':
                    result = TimeSpan.FromHours(val);
                    break;
                case 'm':
                    result = TimeSpan.FromMinutes(val);
                    break;
                default:
                    result = TimeSpan.FromSeconds(val);
                    break;
            }
            return result;
        }
    }
}
