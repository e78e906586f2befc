namespace SharedWebAPI.Services
{
    /// <summary>Group-name parts of the SignalR subscriptions.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class SignalRRegistrationConstants
    {
        /// <summary>Put before a session's web ID to name the group that hears its comment changes.</summary>
        public const string COMMENT_GROUP_NOTIFICATION_PREFIX = "comments:";
    }
}
