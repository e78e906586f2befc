using System;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharedWebAPI.Models;
using SharedWebAPI.Security;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// Signs in a viewer who holds a live-share link: the cookie CookieName holds
    /// "shareId/password"; an active, unexpired link with that pair gives a principal of the
    /// live-share scheme, which may read the one summary or target the link shares.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SelfHostedLiveShareAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string CookieName = "LiveShare";
        public const string ShareIdClaim = "LiveShareId";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly WebInterfaceContext _context;

        public SelfHostedLiveShareAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
            IHttpContextAccessor httpContextAccessor, WebInterfaceContext context)
            : base(options, logger, encoder)
        {
            _httpContextAccessor = httpContextAccessor;
            _context = context;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            LiveShareLink link = await FindLinkAsync(Request.Cookies[CookieName]);
            if (link == null)
                return AuthenticateResult.NoResult();

            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, link.ShareWithName ?? link.ShareId),
                new Claim(ShareIdClaim, link.ShareId),
            }, WebClaims.LiveShareScheme);
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }

        /// <summary>The link named by the current request's live-share cookie, or null.</summary>
        public Task<LiveShareLink> GetCookieLiveShareLinkAsync()
        {
            HttpContext http = _httpContextAccessor?.HttpContext;
            return FindLinkAsync(http?.Request.Cookies[CookieName]);
        }

        private async Task<LiveShareLink> FindLinkAsync(string cookie)
        {
            if (string.IsNullOrEmpty(cookie) || _context == null)
                return null;
            string[] parts = cookie.Split('/');
            if (parts.Length != 2)
                return null;
            string shareId = parts[0];
            string password = parts[1];
            LiveShareLink link = await _context.LiveShareLinks.FirstOrDefaultAsync(l => l.ShareId == shareId && l.SecurePW == password);
            if (link == null || !link.Active || (link.ExpirationDate.HasValue && link.ExpirationDate.Value < DateTime.UtcNow))
                return null;
            return link;
        }
    }
}
