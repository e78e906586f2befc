using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace SharedWebAPI.Models
{
    /// <summary>A stored session as the web session list shows it, with the sentinel that runs it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebSessionSnapshot
    {
        public string ID { get; set; }
        public string UniqueID { get; set; }
        public string SentinelUniqueID { get; set; }
        public string SentinelName { get; set; }

        public WebSessionSnapshot()
        {
        }

        public WebSessionSnapshot(ISessionSnapshot snapshot)
        {
            ID = snapshot?.ID;
            UniqueID = snapshot?.UniqueID;
            SentinelUniqueID = snapshot?.SentinelUniqueID;
        }
    }
}
