using System;

namespace Seldevel.Share
{
    /// <summary>A shared trace link as the share menu lists it: its target and the date to show.</summary>
    public class ShareEntry
    {
        public string Target { get; set; }

        public DateTime DisplayDate { get; set; }
    }
}
