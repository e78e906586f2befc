using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using SharedWebAPI.Security;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// Who is calling the web services: the HTTP request's user, or the hub connection's user
    /// handed over by the account service (UseUser) when a hub call runs outside a request.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CurrentUserService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly UserManager<ApplicationUser> _userManager;
        private ClaimsPrincipal _user;

        public CurrentUserService(IHttpContextAccessor httpContextAccessor, UserManager<ApplicationUser> userManager)
        {
            _httpContextAccessor = httpContextAccessor;
            _userManager = userManager;
        }

        public ClaimsPrincipal User => _user ?? _httpContextAccessor?.HttpContext?.User;

        public void UseUser(ClaimsPrincipal user)
        {
            _user = user;
        }

        /// <summary>True when the caller came in through a live-share link, not an account.</summary>
        public bool IsLiveShare => User?.Identities.Any(i => i.IsAuthenticated && i.AuthenticationType == WebClaims.LiveShareScheme) == true;

        public string GetCurrentUserEmail()
        {
            ClaimsPrincipal user = User;
            if (user?.Identity?.IsAuthenticated != true)
                return null;
            return user.FindFirst(ClaimTypes.Email)?.Value ?? user.Identity.Name;
        }

        public async Task<string> GetCurrentUserEmailAsync()
        {
            ApplicationUser account = await GetCurrentAccountAsync();
            return account?.Email ?? account?.UserName ?? GetCurrentUserEmail();
        }

        public async Task<ApplicationUser> GetCurrentAccountAsync()
        {
            ClaimsPrincipal user = User;
            if (user?.Identity?.IsAuthenticated != true || IsLiveShare || _userManager == null)
                return null;
            return await _userManager.GetUserAsync(user);
        }

        public async Task<bool> HasTargetManagement()
        {
            if (User?.HasClaim(c => c.Type == WebClaims.TargetManagement) == true)
                return true;
            ApplicationUser account = await GetCurrentAccountAsync();
            return account != null && account.CanManageTargets;
        }

        public async Task<bool> HasSummaryManagementClaim()
        {
            if (User?.HasClaim(c => c.Type == WebClaims.SummaryManagement) == true)
                return true;
            ApplicationUser account = await GetCurrentAccountAsync();
            return account != null && account.CanManageSummaries;
        }
    }
}
