namespace SharedWebAPI.Services
{
    /// <summary>The partitions of the web key-value store.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public enum KVPType
    {
        General,
        User,
        Display,
        LiveShare
    }
}
