using Microsoft.AspNetCore.Identity;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>A user of the self-hosted web interface (ASP.NET Core Identity).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ApplicationUser : IdentityUser
    {
        /// <summary>May start, stop and change targets.</summary>
        public bool CanManageTargets { get; set; } = true;

        /// <summary>May create, change and close summaries.</summary>
        public bool CanManageSummaries { get; set; } = true;
    }
}
