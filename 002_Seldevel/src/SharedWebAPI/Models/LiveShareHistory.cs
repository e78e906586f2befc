/*
 * One access-log record for a shared link: when it happened, from which IP address, what action
 * was taken and free log text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SharedWebAPI.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class LiveShareHistory
    {
        [Key]
        public long      DbId         { get; set; }
        public long      LinkId       { get; set; }
        /// <summary>
        /// The related LiveShareLink for this entry.
        /// </summary>
        public virtual LiveShareLink Link { get; set; }
        public DateTime  Date         { get; set; }
        public string    IPAddress    { get; set; }
        public string    Action       { get; set; }
        public string    LogText      { get; set; }
    }
}
