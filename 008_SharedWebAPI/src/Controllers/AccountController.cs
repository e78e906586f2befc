using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SharedWebAPI.Controllers
{
    /// <summary>Sign-in, sign-out and the signed-in user, over HTTP (the hub needs a signed-in caller).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [ApiController]
    [Route("api/account")]
    public class AccountController : ControllerBase
    {
        private readonly IAccountService _accountService;

        public AccountController(IAccountService accountService)
        {
            _accountService = accountService;
        }

        [AllowAnonymous]
        [HttpPost("login")]
        public async Task<ActionResult<ServiceUser>> Login([FromBody] LoginModel model)
        {
            ServiceUser user = await _accountService.Login(model);
            if (!user.IsAuthenticated && !user.RequiresTwoFactor)
                return Unauthorized(user);
            return user;
        }

        [HttpPost("logout")]
        public Task<bool> Logout() => _accountService.Logout();

        [HttpGet("me")]
        public Task<ServiceUser> Me() => _accountService.GetCurrentUser();
    }
}
