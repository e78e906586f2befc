using System;
using System.Globalization;

namespace Cache
{
    /// <summary>
    /// Turns a value read from the database (which may be null or DBNull, or stored as another
    /// numeric type) into the type the caller wants, or the given fallback when it can't.
    /// </summary>
    public static class ValueConverter
    {
        public static T Convert<T>(object value, T fallback)
        {
            if (value == null || value is DBNull)
                return fallback;
            if (value is T typed)
                return typed;

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum)
                    return (T)Enum.ToObject(target, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
                if (target == typeof(DateTime) && value is long ms)
                    return (T)(object)Seldevel.Utils.DateTimeExtensions.FromUnixTime(ms);
                if (target == typeof(Guid))
                    return (T)(object)Guid.Parse(value.ToString());
                return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return fallback;
            }
        }

        public static T ConvertTo<T>(object value, T fallback) => Convert(value, fallback);

        public static T A<T>(object value, T fallback) => Convert(value, fallback);
    }
}
