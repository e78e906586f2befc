using App.Common;
using Seldevel.Model;

namespace CacheEntries
{
    /// <summary>A column whose text a formatter reads from the row (name, hop, counts...).</summary>
    public class TextColumn : ColumnDef
    {
        private readonly ColumnTextFormatter formatter;

        public TextColumn(string name, string caption, ColumnAlignment align, double width, ColumnTextFormatter formatter, float sizeAbility = 0f)
            : base(name, caption, align, width, sizeAbility)
        {
            this.formatter = formatter;
        }

        public override string GetDisplayText(GridRow row)
        {
            return row == null ? string.Empty : formatter(this, row) ?? string.Empty;
        }
    }
}
