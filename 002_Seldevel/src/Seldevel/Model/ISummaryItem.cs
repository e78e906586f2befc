using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>One host of a summary: the trace (collector) it comes from and its host id there.</summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISummaryItem
    {
        [Member(1)]
        string CollectorID { get; set; }

        [Member(2)]
        int HostID { get; set; }
    }
}
