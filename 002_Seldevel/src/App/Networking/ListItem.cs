namespace App.Networking
{
    /// <summary>An item handed to an <see cref="ItemHandler"/>. Nothing in the program reads its members, so none are declared.</summary>
    public class ListItem
    {
    }
}
