namespace Seldevel.ViewModel
{
    /// <summary>How one column of a grid is shown: its place, width and whether the user hid it (saved with the layout).</summary>
    public class ColumnDisplayState
    {
        /// <summary>The column's name (ColumnDef.Name).</summary>
        public string ColDefName { get; set; }

        /// <summary>The column's place from the left; negative when it is not in the grid.</summary>
        public int Index { get; set; }

        public double Width { get; set; }

        public bool Hidden { get; set; }
    }
}
