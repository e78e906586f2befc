namespace SharedWebAPI.Models
{
    /// <summary>The signed-in web user as the client sees it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ServiceUser
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool RequiresTwoFactor { get; set; }
        public bool TwoFactorEnabled { get; set; }
    }
}
