namespace Callbacks
{
    /// <summary>A grid cell that measures and draws its own text (Callbacks.ColumnCell).</summary>
    public interface ITextMeasurer
    {
    }
}
