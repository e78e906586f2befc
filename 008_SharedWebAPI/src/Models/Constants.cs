namespace SharedWebAPI
{
    /// <summary>Values the web client and the server share.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class Constants
    {
        /// <summary>The web client version sent with support tickets.</summary>
        public const string CurrentWebClientVersion = "1.0";

        /// <summary>The label of the claims identity that holds a connection's query start values.</summary>
        public const string QueryStartValuesIdentityKey = "QueryStartValues";
    }
}
