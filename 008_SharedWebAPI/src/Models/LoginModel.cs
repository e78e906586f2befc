namespace SharedWebAPI.Models
{
    /// <summary>A sign-in request: user name, password, an optional two-factor code.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string TwoFactorCode { get; set; }
        public bool RememberMe { get; set; }
    }
}
