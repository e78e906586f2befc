using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// The stats of one host over a time range, as the web interface asks for them: the host's
    /// address and name, the trace's label, and the stat values as a blob (empty when the request
    /// failed; the address and comment then say why).
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface TraceStats
    {
        [Member(1)]
        string Address { get; set; }

        [Member(2)]
        string Comment { get; set; }

        /// <summary>The label of the trace the host belongs to.</summary>
        [Member(3)]
        string Condition { get; set; }

        [Member(4)]
        byte[] StatData { get; set; }
    }

    public class TraceStatsEntry : TraceStats
    {
        public string Address { get; set; }
        public string Comment { get; set; }
        public string Condition { get; set; }
        public byte[] StatData { get; set; }

        public void SetAddress(string value) { Address = value; }
        public void SetComment(string value) { Comment = value; }
        public void SetCondition(string value) { Condition = value; }
        public void SetStatData(byte[] value) { StatData = value ?? new byte[0]; }
    }
}
