/*
 * Context menu for a time graph: an inert line showing a timestamp, then hide-graph, reset-focus,
 * copy, details, save and close entries split by separators. The items are created as field
 * initializers, and BuildItems hands them over in one fixed order. The constructor then disables
 * the timestamp line and hides the details item. UpdateTimeTitle rewrites the timestamp line's
 * title from a DateTime, using a format string from StringCache.
 */
using System;
using AppKit;
using Foundation;
using LocalizationResources;
using App.StringTables;
using TraceWindows;

namespace GraphWidgets
{
    public class TimeGraphContextMenu : Callbacks.ContextMenuBase
    {
        #region Properties

        public TrackedMenuItem InfoItem() { return _itemLastUpdate; }
        private void SetInfoItem(TrackedMenuItem value) { _itemLastUpdate = value; }

        public NSMenuItem FirstSeparator() { return _itemSeparator1; }
        private void SetFirstSeparator(NSMenuItem value) { _itemSeparator1 = value; }

        public NSMenuItem SecondSeparator() { return _itemSeparator2; }
        private void SetSecondSeparator(NSMenuItem value) { _itemSeparator2 = value; }

        public TrackedMenuItem HideGraphItem() { return _itemHideGraph; }
        private void SetHideGraphItem(TrackedMenuItem value) { _itemHideGraph = value; }

        public NSMenuItem ThirdSeparator() { return _itemSeparator3; }
        private void SetThirdSeparator(NSMenuItem value) { _itemSeparator3 = value; }

        public TrackedMenuItem ResetFocusItem() { return _itemResetFocus; }
        private void SetResetFocusItem(TrackedMenuItem value) { _itemResetFocus = value; }

        public NSMenuItem FourthSeparator() { return _itemSeparator4; }
        private void SetFourthSeparator(NSMenuItem value) { _itemSeparator4 = value; }

        public TrackedMenuItem CopyItem() { return _itemCopy; }
        private void SetCopyItem(TrackedMenuItem value) { _itemCopy = value; }

        public TrackedMenuItem DetailsItem() { return _itemDetails; }
        private void SetDetailsItem(TrackedMenuItem value) { _itemDetails = value; }

        public TrackedMenuItem SaveItem() { return _itemSave; }
        private void SetSaveItem(TrackedMenuItem value) { _itemSave = value; }

        public NSMenuItem FifthSeparator() { return _itemSeparator5; }
        private void SetFifthSeparator(NSMenuItem value) { _itemSeparator5 = value; }

        public TrackedMenuItem CloseItem() { return _itemClose; }
        private void SetCloseItem(TrackedMenuItem value) { _itemClose = value; }

        #endregion

        #region Fields
        /// <summary>
        /// This item is built without a title; in this class only UpdateTimeTitle gives it one.
        /// </summary>
        private TrackedMenuItem _itemLastUpdate = new TrackedMenuItem();
        /// <summary>
        /// Separators 1 and 2 sit next to each other in BuildItems, so the timestamp line is
        /// followed by two separators in a row.
        /// </summary>
        private NSMenuItem _itemSeparator1 = NSMenuItem.SeparatorItem;
        private NSMenuItem _itemSeparator2 = NSMenuItem.SeparatorItem;
        private TrackedMenuItem _itemHideGraph = new TrackedMenuItem(Strings.TimeGraphContextMenuHideGraph);
        private NSMenuItem _itemSeparator3 = NSMenuItem.SeparatorItem;
        private TrackedMenuItem _itemResetFocus = new TrackedMenuItem(Strings.TimeGraphContextMenuResetFocus);
        private NSMenuItem _itemSeparator4 = NSMenuItem.SeparatorItem;
        private TrackedMenuItem _itemCopy = new TrackedMenuItem(StringCache.fE());
        private TrackedMenuItem _itemDetails = new TrackedMenuItem(StringCache.fe());
        private TrackedMenuItem _itemSave = new TrackedMenuItem(StringCache.fF());
        private NSMenuItem _itemSeparator5 = NSMenuItem.SeparatorItem;
        private TrackedMenuItem _itemClose = new TrackedMenuItem(StringCache.ff());

        #endregion

        protected override void BuildItems()
        {
            // Lists all twelve fields in the same order as their declarations; any field left out
            // of this array is not passed to A.
            A(new NSMenuItem[] { _itemLastUpdate, _itemSeparator1, _itemSeparator2, _itemHideGraph, _itemSeparator3, _itemResetFocus, _itemSeparator4, _itemCopy, _itemDetails, _itemSave, _itemSeparator5, _itemClose });
        }

        public void UpdateTimeTitle(DateTime j)
        {
            // The time is formatted with the string from StringCache.fd(), and ToString(string)
            // also applies the current culture's conventions.
            InfoItem().Title = j.ToString(StringCache.fd());
        }

        public TimeGraphContextMenu()
        {
            // Disabled so the timestamp line serves as information and can't be chosen.
            InfoItem().Enabled = false;
            // The details item stays in the array but hidden, so copy is followed directly by
            // save.
            DetailsItem().Hidden = true;
        }
    }
}
