using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Sign-in and account upkeep for the web interface over ASP.NET Core Identity; hands a hub
    /// connection's user to the current-user service for the calls that follow.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AccountService : IAccountService
    {
        private readonly SignInManager<ApplicationUser> _signInManager;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly CurrentUserService _currentUserService;

        public AccountService(SignInManager<ApplicationUser> signInManager, UserManager<ApplicationUser> userManager, CurrentUserService currentUserService)
        {
            _signInManager = signInManager;
            _userManager = userManager;
            _currentUserService = currentUserService;
        }

        public async Task<ServiceUser> Login(LoginModel model)
        {
            if (model == null || string.IsNullOrEmpty(model.UserName))
                return new ServiceUser { IsAuthenticated = false };

            SignInResult result = await _signInManager.PasswordSignInAsync(model.UserName, model.Password ?? string.Empty, model.RememberMe, lockoutOnFailure: true);
            if (result.RequiresTwoFactor && !string.IsNullOrEmpty(model.TwoFactorCode))
            {
                string code = model.TwoFactorCode.Replace(" ", string.Empty).Replace("-", string.Empty);
                result = await _signInManager.TwoFactorAuthenticatorSignInAsync(code, model.RememberMe, false);
            }

            ApplicationUser user = await _userManager.FindByNameAsync(model.UserName);
            return new ServiceUser
            {
                UserName = model.UserName,
                Email = result.Succeeded ? user?.Email : null,
                IsAuthenticated = result.Succeeded,
                RequiresTwoFactor = result.RequiresTwoFactor,
                TwoFactorEnabled = user != null && result.Succeeded && user.TwoFactorEnabled,
            };
        }

        public async Task<bool> Logout()
        {
            await _signInManager.SignOutAsync();
            return true;
        }

        public async Task<ServiceUser> GetCurrentUser()
        {
            ApplicationUser user = await _currentUserService.GetCurrentAccountAsync();
            if (user == null)
            {
                var principal = _currentUserService.User;
                return new ServiceUser { UserName = principal?.Identity?.Name, IsAuthenticated = principal?.Identity?.IsAuthenticated == true };
            }
            return new ServiceUser { UserName = user.UserName, Email = user.Email, IsAuthenticated = true, TwoFactorEnabled = user.TwoFactorEnabled };
        }

        public async Task<bool> ChangePassword(string currentPassword, string newPassword)
        {
            ApplicationUser user = await _currentUserService.GetCurrentAccountAsync();
            if (user == null)
                return false;
            IdentityResult result = await _userManager.ChangePasswordAsync(user, currentPassword, newPassword);
            return result.Succeeded;
        }

        public Task UseHubContext(HubCallerContext context)
        {
            _currentUserService.UseUser(context?.User);
            return Task.CompletedTask;
        }

        public async Task DisableTwoFactorAuthentication()
        {
            ApplicationUser user = await RequireAccountAsync();
            await _userManager.SetTwoFactorEnabledAsync(user, false);
            await _userManager.ResetAuthenticatorKeyAsync(user);
        }

        public async Task<TwoFactorVerificationResult> UseVerificationForTwoFactorEnrollment(string code)
        {
            ApplicationUser user = await RequireAccountAsync();
            string token = (code ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
            bool valid = await _userManager.VerifyTwoFactorTokenAsync(user, _userManager.Options.Tokens.AuthenticatorTokenProvider, token);
            if (!valid)
                return new TwoFactorVerificationResult { Succeeded = false };

            await _userManager.SetTwoFactorEnabledAsync(user, true);
            var codes = await _userManager.GenerateNewTwoFactorRecoveryCodesAsync(user, 10);
            return new TwoFactorVerificationResult { Succeeded = true, RecoveryCodes = codes?.ToArray() };
        }

        public async Task<TwoFactorEnrollmentInfo> GetTwoFactorEnrollmentInformation()
        {
            ApplicationUser user = await RequireAccountAsync();
            string key = await _userManager.GetAuthenticatorKeyAsync(user);
            if (string.IsNullOrEmpty(key))
            {
                await _userManager.ResetAuthenticatorKeyAsync(user);
                key = await _userManager.GetAuthenticatorKeyAsync(user);
            }
            string issuer = Uri.EscapeDataString(typeof(AccountService).Assembly.GetName().Name);
            string account = Uri.EscapeDataString(user.Email ?? user.UserName);
            return new TwoFactorEnrollmentInfo
            {
                SharedKey = key,
                AuthenticatorUri = "otpauth://totp/" + issuer + ":" + account + "?secret=" + key + "&issuer=" + issuer + "&digits=6",
                Enabled = user.TwoFactorEnabled,
            };
        }

        private async Task<ApplicationUser> RequireAccountAsync()
        {
            return await _currentUserService.GetCurrentAccountAsync()
                ?? throw new SharedWebAPI.MainStructures.UnauthorizedException("Not signed in");
        }
    }
}
