/*
 * Event argument holding a host id, key, alias and name, exposed both through get/set method pairs
 * and through explicit IHost and IHostNameResolutionArgs members over the same fields.
 */
using Seldevel.Model;
using Remoting;

namespace Collector
{
    [ConstructClass(ConstructType.Event)]
    public partial class HostNameResolutionArgs : IHostNameResolutionArgs
    {
        private int hostId;
        private int hostKey;
        private string aliasName;
        private string hostName;
        int IHost.HostID { get => hostId; set => hostId = value; }
        string IHost.AliasName { get => aliasName; set => aliasName = value; }
        string IHost.HostName { get => hostName; set => hostName = value; }
        /// <summary>
        /// HostCount reads hostKey and OutName reads hostName, so setting HostKey or HostName
        /// changes what these report.
        /// </summary>
        int IHostNameResolutionArgs.HostCount => hostKey;
        string IHostNameResolutionArgs.OutName => hostName;
        public int HostId() => hostId;
        public void HostId(int f) => hostId = f;
        public int HostKey() => hostKey;
        public void HostKey(int f) => hostKey = f;
        public string AliasName() => aliasName;
        public void AliasName(string f) => aliasName = f;
        public string HostName() => hostName;
        public void HostName(string f) => hostName = f;
        /// <summary>
        /// Copies the id, alias and name from the source host, then passes the source to Assign;
        /// hostKey is not set here.
        /// </summary>
        public HostNameResolutionArgs(IHost f)
        {
            HostId(f.HostID);
            AliasName(f.AliasName);
            HostName(f.HostName);
            Assign(f);
        }
        public HostNameResolutionArgs()
        {

        }
    }
}
