namespace SharedWebAPI.Security
{
    /// <summary>The claims that grant web users management rights, and the live-share scheme name.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class WebClaims
    {
        public const string TargetManagement = "TargetManagement";
        public const string SummaryManagement = "SummaryManagement";
        public const string LiveShareScheme = "LiveShare";
    }
}
