namespace SharedWebAPI.Models
{
    /// <summary>What an authenticator app needs to enrol: the shared key and its otpauth URI.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TwoFactorEnrollmentInfo
    {
        public string SharedKey { get; set; }
        public string AuthenticatorUri { get; set; }
        public bool Enabled { get; set; }
    }
}
