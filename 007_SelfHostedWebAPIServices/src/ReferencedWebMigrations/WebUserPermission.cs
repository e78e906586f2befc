using System.ComponentModel.DataAnnotations;

namespace ReferencedWebMigrations.Models
{
    /// <summary>
    /// A permission a web user holds: on one collector, or on all (CollectorID null). Stored as
    /// the number of SelfHostedDataService.UserPermissionType.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebUserPermission
    {
        [Key]
        public long DbId { get; set; }
        public string Email { get; set; }
        public string CollectorID { get; set; }
        public int Permission { get; set; }
    }
}
