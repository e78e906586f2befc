namespace D
{
    /// <summary>What a text colour is for.</summary>
    public enum ColorRole
    {
        Primary,
        Secondary
    }
}
