namespace SharedWebAPI.Models
{
    /// <summary>
    /// Fixed parts of web IDs and names. A summary's web ID is SUMMARY_ID_PREFIX (four
    /// characters; callers strip it with Remove(0, 4)) followed by its encoded unique ID.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class WebConstants
    {
        public const string SUMMARY_ID_PREFIX = "sum_";
        /// <summary>Put before a summary name that is an e-mail address.</summary>
        public const string EMAIL_KEYWORD = "email:";
        public const string EMPTY_STRING = "";
    }
}
