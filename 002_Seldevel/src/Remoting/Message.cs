using System;
using System.Linq;

namespace Remoting
{
    /// <summary>
    /// One call from a proxy to a service: the contract id, the member and its arguments.
    /// </summary>
    public class Message
    {
        private static long lastId;

        public Message(string contractId, string memberName, object[] args)
        {
            Id = System.Threading.Interlocked.Increment(ref lastId);
            ContractID = contractId;
            MemberName = memberName;
            Args = args ?? Array.Empty<object>();
            Created = DateTime.UtcNow;
        }

        public long Id { get; }

        public string ContractID { get; }

        public string MemberName { get; }

        public object[] Args { get; }

        public DateTime Created { get; }

        public string GetTraceDescription()
        {
            return "#" + Id + " " + ContractID + "." + MemberName + "(" +
                   string.Join(", ", Args.Select(a => a?.GetType().Name ?? "null")) + ")";
        }
    }
}
