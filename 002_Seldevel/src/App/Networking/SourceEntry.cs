namespace App.Networking
{
    /// <summary>An entry an <see cref="IItemListSource"/> lists. Nothing in the program reads its members, so none are declared.</summary>
    public class SourceEntry
    {
    }
}
