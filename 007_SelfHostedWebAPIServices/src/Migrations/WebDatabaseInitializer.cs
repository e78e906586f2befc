using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Identity;

namespace SelfHostedWebMigrations
{
    /// <summary>
    /// Brings the web database to its current form (created from the model when missing) and
    /// makes sure the interface's sign-in account exists with the password from the settings.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class WebDatabaseInitializer
    {
        /// <summary>The account the web server's password (from the settings) signs in.</summary>
        public const string AdminUserName = "admin";

        public static async Task InitializeAsync(IServiceProvider services, string adminPassword)
        {
            using (IServiceScope scope = services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<WebInterfaceContext>();
                await context.Database.EnsureCreatedAsync();

                if (string.IsNullOrEmpty(adminPassword))
                    return;

                var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                ApplicationUser admin = await users.FindByNameAsync(AdminUserName);
                if (admin == null)
                {
                    admin = new ApplicationUser { UserName = AdminUserName, Email = AdminUserName + "@localhost", EmailConfirmed = true };
                    IdentityResult created = await users.CreateAsync(admin, adminPassword);
                    if (!created.Succeeded)
                        throw new InvalidOperationException("Cannot create the web interface account: " + string.Join("; ", created.Errors));
                }
                else if (!await users.CheckPasswordAsync(admin, adminPassword))
                {
                    string token = await users.GeneratePasswordResetTokenAsync(admin);
                    await users.ResetPasswordAsync(admin, token, adminPassword);
                }
            }
        }
    }
}
