using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Numerics;

namespace Seldevel.NetworkDiscovery.Model
{
    /// <summary>
    /// A device found by local network discovery. Each discovery method fills in what it learns
    /// (ping latency, MAC address and vendor, host name, the protocols that saw it, descriptions
    /// such as an SSDP server line); <see cref="Merge"/> joins the findings for one address.
    /// </summary>
    public class DiscoveredDevice
    {
        private readonly List<string> protocols = new List<string>();
        private readonly List<string> descriptions = new List<string>();

        public DiscoveredDevice(IPAddress address)
        {
            IPAddress = address ?? throw new ArgumentNullException(nameof(address));
        }

        public IPAddress IPAddress { get; }

        public string IPAddressString => IPAddress.ToString();

        public string MACAddress { get; set; }

        public string Vendor { get; set; }

        public string Hostname { get; set; }

        /// <summary>Ping round trip in milliseconds; NaN when no ping was answered.</summary>
        public float LatencyMs { get; set; } = float.NaN;

        public IReadOnlyList<string> Protocols => protocols;

        public IReadOnlyList<string> Descriptions => descriptions;

        public void AddProtocol(string protocol)
        {
            if (!string.IsNullOrEmpty(protocol) && !protocols.Contains(protocol))
                protocols.Add(protocol);
        }

        public void AddDescription(string description)
        {
            if (!string.IsNullOrWhiteSpace(description) && !descriptions.Contains(description))
                descriptions.Add(description);
        }

        /// <summary>Takes what <paramref name="other"/> (a finding for the same address) knows and this device does not.</summary>
        public void Merge(DiscoveredDevice other)
        {
            if (other == null || other == this)
                return;
            if (!string.IsNullOrEmpty(other.MACAddress))
                MACAddress = other.MACAddress;
            if (!string.IsNullOrEmpty(other.Vendor))
                Vendor = other.Vendor;
            if (!string.IsNullOrEmpty(other.Hostname))
                Hostname = other.Hostname;
            if (!float.IsNaN(other.LatencyMs))
                LatencyMs = other.LatencyMs;
            foreach (var p in other.protocols)
                AddProtocol(p);
            foreach (var d in other.descriptions)
                AddDescription(d);
        }

        public DiscoveredDevice Clone()
        {
            var copy = new DiscoveredDevice(IPAddress);
            copy.Merge(this);
            return copy;
        }

        /// <summary>The value shown in a column, in a form that sorts the way the column should (addresses numerically).</summary>
        public IComparable GetValue(DeviceInfoColumnType column)
        {
            switch (column)
            {
                case DeviceInfoColumnType.IP:
                    var bytes = IPAddress.GetAddressBytes();
                    // IPv4 before IPv6, then by numeric value
                    return (bytes.Length, new BigInteger(bytes, isUnsigned: true, isBigEndian: true));
                case DeviceInfoColumnType.MacAddr:
                    return MACAddress ?? string.Empty;
                case DeviceInfoColumnType.MacVender:
                    return Vendor ?? string.Empty;
                case DeviceInfoColumnType.Hostname:
                    return Hostname ?? string.Empty;
                case DeviceInfoColumnType.PingLatency:
                    return LatencyMs;
                case DeviceInfoColumnType.Protocols:
                    return string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, protocols);
                case DeviceInfoColumnType.Descriptions:
                    return string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, descriptions);
                default:
                    throw new ArgumentOutOfRangeException(nameof(column));
            }
        }

        /// <summary>The text of a column's cell.</summary>
        public string GetText(DeviceInfoColumnType column)
        {
            switch (column)
            {
                case DeviceInfoColumnType.IP:
                    return IPAddressString;
                case DeviceInfoColumnType.PingLatency:
                    return float.IsNaN(LatencyMs) ? string.Empty : LatencyMs.ToString("0.#", CultureInfo.CurrentCulture);
                default:
                    return (string)GetValue(column);
            }
        }

        /// <summary>
        /// The cell texts of every column (in the order of <see cref="DeviceInfoColumnType"/>), each
        /// quoted where needed so the fields can be joined by the list separator into a CSV line.
        /// </summary>
        public string[] ToDelimitedStringArray()
        {
            var separator = CultureInfo.InvariantCulture.TextInfo.ListSeparator;
            return Enum.GetValues(typeof(DeviceInfoColumnType)).Cast<DeviceInfoColumnType>()
                .Select(c => Quote(c == DeviceInfoColumnType.PingLatency && !float.IsNaN(LatencyMs)
                    ? LatencyMs.ToString(CultureInfo.InvariantCulture)
                    : GetText(c), separator))
                .ToArray();
        }

        internal static string Quote(string field, string separator)
        {
            const char quote = '"';
            field = field ?? string.Empty;
            if (field.Contains(separator) || field.IndexOf(quote) >= 0 || field.IndexOf('\n') >= 0 || field.IndexOf('\r') >= 0)
                return quote + field.Replace(quote.ToString(), new string(quote, 2)) + quote;
            return field;
        }

        public static DiscoveredDevice FromDTO(DiscoveredDeviceInfoDTO dto)
        {
            if (dto == null || !IPAddress.TryParse(dto.IPString, out var address))
                return null;
            var device = new DiscoveredDevice(address)
            {
                MACAddress = dto.MacAddressString,
                Vendor = dto.MacVendorInfo,
                Hostname = dto.Hostname,
                LatencyMs = dto.ResponseLatency,
            };
            foreach (var p in dto.DiscoveryProtocols ?? Array.Empty<string>())
                device.AddProtocol(p);
            foreach (var d in dto.Descriptions ?? Array.Empty<string>())
                device.AddDescription(d);
            return device;
        }

        public DiscoveredDeviceInfoDTO ToDTO() => new DiscoveredDeviceInfoDTO
        {
            IPString = IPAddressString,
            MacAddressString = MACAddress,
            MacVendorInfo = Vendor,
            Hostname = Hostname,
            ResponseLatency = LatencyMs,
            DiscoveryProtocols = protocols.ToArray(),
            Descriptions = descriptions.ToArray(),
        };
    }
}
