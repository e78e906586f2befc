using System;
using System.Collections.Generic;
using AppKit;
using Seldevel.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// Controls the user alert side panel of a trace window: created when the alerts toggle is switched on,
    /// fed with the grid's graphed and selected rows, disposed when switched off.
    /// </summary>
    public class UserAlertController : IDisposable
    {
        private readonly GridType gridType;
        private IEnumerable<TraceRow> pendingRows;
        private IEnumerable<TraceRow> pendingSelection;

        public UserAlertController(GridType gridType)
        {
            this.gridType = gridType;
        }

        public UserAlertPanel View { get; private set; }

        public GridType GetGridType() => gridType;

        /// <summary>Creates the panel and shows the rows given before.</summary>
        public void Initialize()
        {
            if (View == null)
                View = new UserAlertPanel();
            View.SetRows(pendingRows, pendingSelection);
        }

        /// <summary>The grid's graphed rows and its selected rows.</summary>
        public void UpdateRows(IEnumerable<TraceRow> rows, IEnumerable<TraceRow> selectedRows)
        {
            pendingRows = rows;
            pendingSelection = selectedRows;
            View?.SetRows(rows, selectedRows);
        }

        public void Dispose()
        {
            if (View != null)
            {
                View.SetActive(false);
                View.Dispose();
                View = null;
            }
        }
    }
}
