using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Seldevel.NetworkDiscovery;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The CSV layout of the discovered device export: <see cref="A"/> is the field separator
    /// (the invariant list separator, as <see cref="DiscoveredDevice.ToDelimitedStringArray"/> quotes
    /// for), <see cref="B"/> the header line: the columns' display names in column order.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public sealed class IdentityCsv
    {
        private static readonly Lazy<IdentityCsv> instance = new Lazy<IdentityCsv>(() => new IdentityCsv());

        private IdentityCsv()
        {
            A = CultureInfo.InvariantCulture.TextInfo.ListSeparator;
            B = string.Join(A, Enum.GetValues(typeof(DeviceInfoColumnType)).Cast<DeviceInfoColumnType>()
                .Select(c => DiscoveredDevice.Quote(ColumnTitle(c), A)));
        }

        public static IdentityCsv Instance() => instance.Value;

        /// <summary>Field separator.</summary>
        public string A { get; }

        /// <summary>Header line.</summary>
        public string B { get; }

        public static string ColumnTitle(DeviceInfoColumnType column) =>
            typeof(DeviceInfoColumnType).GetField(column.ToString())
                .GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name ?? column.ToString();
    }
}
