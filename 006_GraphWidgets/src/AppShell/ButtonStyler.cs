using AppKit;

namespace AppShell
{
    /// <summary>
    /// Small view helpers the windows share: redraw a grid cell whose look depends on its row's state, and clear
    /// a grid's selection before the rows of a search or of opened sessions are selected.
    /// </summary>
    public static class ButtonStyler
    {
        /// <summary>Has the cell drawn again (its background follows the row's latency and state).</summary>
        public static void A(NSView cell)
        {
            if (cell != null)
            {
                cell.NeedsDisplay = true;
            }
        }

        /// <summary>Clears the table's selection.</summary>
        public static void A(NSTableView table) => table?.DeselectAll(null);

        public static void Apply(NSTableView table) => A(table);

        /// <summary>
        /// True if <paramref name="editor"/> is the field editor of <paramref name="control"/> and its selection
        /// is no longer than <paramref name="maxSelection"/> characters: a single click placed the caret (a
        /// double click or a drag selects more).
        /// </summary>
        public static bool A(NSTextView editor, NSTextField control, int maxSelection)
        {
            if (editor == null || control == null)
            {
                return false;
            }
            if (control.CurrentEditor != null && !ReferenceEquals(control.CurrentEditor, editor))
            {
                return false;
            }
            return editor.SelectedRange.Length <= maxSelection;
        }
    }
}
