using System;
using System.Linq;
using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>Sizing and sorting helpers of the discovery window's controls.</summary>
    public static class DiscoveryViewExtensions
    {
        /// <summary>Sizes the control to fit its content, with the given height.</summary>
        public static void SizeToFit(this NSControl control, nfloat height)
        {
            control.SizeToFit();
            control.SetFrameSize(new CGSize(control.Frame.Width, height));
        }

        /// <summary>Highlights the column of the table's first sort descriptor (none when unsorted).</summary>
        public static void RefreshSortIndicators(this NSTableView tableView)
        {
            var first = tableView.SortDescriptors?.FirstOrDefault();
            tableView.HighlightedTableColumn = first == null
                ? null
                : tableView.TableColumns().FirstOrDefault(c => c.SortDescriptorPrototype?.Key == first.Key);
        }
    }
}
