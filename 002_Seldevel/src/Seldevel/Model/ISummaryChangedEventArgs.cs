using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>A change of a summary: a host added or removed, or its collector paused or started.</summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISummaryChangedEventArgs
    {
        [Member(1)]
        string SummaryID { get; set; }

        [Member(2)]
        SummaryChangeType ChangeType { get; set; }

        [Member(3)]
        string CollectorID { get; set; }

        [Member(4)]
        int HostID { get; set; }
    }
}
