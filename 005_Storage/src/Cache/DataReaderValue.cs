using System.Data;

namespace Cache
{
    /// <summary>Reads one column of the current row, converted, or a fallback when it is null.</summary>
    public static class DataReaderValue
    {
        public static T A<T>(IDataRecord record, int ordinal, T fallback)
        {
            if (ordinal < 0 || ordinal >= record.FieldCount || record.IsDBNull(ordinal))
                return fallback;
            return ValueConverter.Convert(record.GetValue(ordinal), fallback);
        }

        public static T A<T>(IDataRecord record, string name, T fallback)
        {
            int ordinal;
            try
            {
                ordinal = record.GetOrdinal(name);
            }
            catch (System.IndexOutOfRangeException)
            {
                return fallback;
            }
            return A(record, ordinal, fallback);
        }
    }
}
