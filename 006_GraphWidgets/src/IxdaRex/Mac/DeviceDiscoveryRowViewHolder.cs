using System;
using System.Linq;
using AppKit;
using Seldevel.NetworkDiscovery;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// One row of the device discovery table: the device and a text cell per column, indexed by
    /// the column's <see cref="DeviceInfoColumnType"/> value.
    /// </summary>
    public class DeviceDiscoveryRowViewHolder
    {
        public DeviceDiscoveryRowViewHolder()
        {
            var columns = Enum.GetValues(typeof(DeviceInfoColumnType)).Cast<int>().ToArray();
            Cells = new NSView[columns.Max() + 1];
            foreach (var column in columns)
            {
                Cells[column] = new NSTextField
                {
                    Editable = false,
                    Selectable = false,
                    Bordered = false,
                    DrawsBackground = false,
                    StringValue = string.Empty,
                };
            }
        }

        public DiscoveredDevice Device { get; private set; }

        public NSView[] Cells { get; }

        public void UpdateDevice(DiscoveredDevice device)
        {
            Device = device;
            foreach (DeviceInfoColumnType column in Enum.GetValues(typeof(DeviceInfoColumnType)))
                ((NSTextField)Cells[(int)column]).StringValue = device?.GetText(column) ?? string.Empty;
        }
    }
}
