using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using ReferencedWebMigrations.Models;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;
using UserPermissionType = SelfHostedWebAPI.Services.SelfHostedDataService.UserPermissionType;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// The web interface's own database (SQLite in the app-settings folder): Identity's users,
    /// live-share links with their history, and per-collector permissions.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebInterfaceContext : IdentityDbContext<ApplicationUser>
    {
        public WebInterfaceContext(DbContextOptions<WebInterfaceContext> options) : base(options)
        {
        }

        public DbSet<LiveShareLink> LiveShareLinks { get; set; }
        public DbSet<LiveShareHistory> LiveShareHistories { get; set; }
        public DbSet<WebUserPermission> WebUserPermissions { get; set; }

        /// <summary>
        /// What the user with this e-mail may do with the collector: a permission stored for the
        /// collector, else one stored for all collectors, else Edit for a known user (the
        /// interface's own accounts own every trace), else None.
        /// </summary>
        public async Task<UserPermissionType> GetUserPermissionLevel(string email, string collectorId)
        {
            if (string.IsNullOrEmpty(email))
                return UserPermissionType.None;

            string normalized = email.ToUpperInvariant();
            var stored = await WebUserPermissions
                .Where(p => p.Email.ToUpper() == normalized && (p.CollectorID == collectorId || p.CollectorID == null))
                .ToListAsync();
            var match = stored.FirstOrDefault(p => p.CollectorID == collectorId) ?? stored.FirstOrDefault(p => p.CollectorID == null);
            if (match != null)
                return (UserPermissionType)match.Permission;

            bool known = await Users.AnyAsync(u => u.NormalizedEmail == normalized || u.NormalizedUserName == normalized);
            return known ? UserPermissionType.Edit : UserPermissionType.None;
        }

        public Task<UserPermissionType> GetUserPermissionLevel(string email, long collectorId)
        {
            return GetUserPermissionLevel(email, collectorId.ToString());
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<LiveShareLink>().HasIndex(l => l.ShareId);
            builder.Entity<LiveShareHistory>().HasOne(h => h.Link).WithMany().HasForeignKey(h => h.LinkId);
        }
    }
}
