using CacheEntries;

namespace Seldevel.Model
{
    /// <summary>A text column cut at its end when too narrow (host names), shown in a monospaced-digit font.</summary>
    public class TruncatingColumnDef : TextColumn
    {
        public TruncatingColumnDef(string name, string caption, ColumnAlignment align, double width, ColumnTextFormatter formatter, float sizeAbility = 1f)
            : base(name, caption, align, width, formatter, sizeAbility)
        {
        }
    }

    /// <summary>A free-text column (notes, comments), cut at its end like the truncating column.</summary>
    public class ParagraphColumnDef : TextColumn
    {
        public ParagraphColumnDef(string name, string caption, double width, ColumnTextFormatter formatter, float sizeAbility = 1f)
            : base(name, caption, ColumnAlignment.Left, width, formatter, sizeAbility)
        {
        }
    }
}
