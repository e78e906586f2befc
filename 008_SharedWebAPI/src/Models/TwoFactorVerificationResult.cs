namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TwoFactorVerificationResult
    {
        public bool Succeeded { get; set; }
        public string[] RecoveryCodes { get; set; }
    }
}
