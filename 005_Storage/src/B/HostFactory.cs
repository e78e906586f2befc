using System.Data;
using System.Net;
using Cache;
using HostEntry = Collector.HostEntry;

namespace B
{
    /// <summary>
    /// Builds a host from a row of the importer's host query (<see cref="Storage.DatabaseImporter"/>),
    /// read by position: 0 the row id (the id the hop rows refer to), 1 the host id within the
    /// trace, 2 the address (text or bytes), 3 the host name, 4 the alias.
    /// </summary>
    public static class HostFactory
    {
        public static HostEntry Create(IDataRecord record)
        {
            long rowId = ValueConverter.Convert<long>(record.GetValue(0), 0L);
            int hostId = ValueConverter.Convert<int>(record.GetValue(1), 0);
            IPAddress address = ReadAddress(record.GetValue(2));
            string name = ValueConverter.Convert<string>(record.GetValue(3), null);
            string alias = record.FieldCount > 4 ? ValueConverter.Convert<string>(record.GetValue(4), null) : null;

            var host = new HostEntry(hostId, name, address, (string)null);
            if (!string.IsNullOrEmpty(alias))
            {
                host.AliasName = alias;
            }
            host.SetDbId(rowId);
            return host;
        }

        private static IPAddress ReadAddress(object value)
        {
            if (value is byte[] bytes && (bytes.Length == 4 || bytes.Length == 16))
            {
                return new IPAddress(bytes);
            }
            string text = ValueConverter.Convert<string>(value, null);
            if (!string.IsNullOrEmpty(text) && IPAddress.TryParse(text, out IPAddress parsed))
            {
                return parsed;
            }
            return IPAddress.None;
        }
    }
}
