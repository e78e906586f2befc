namespace SharedWebAPI.Models
{
    /// <summary>
    /// What a list-level row build reports beside its rows: the list's web ID and its details.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public interface IRowUpdate
    {
        string UniqueID { get; }
        ListDetailsDTO Details { get; }
    }
}
