using Seldevel.Model;
using Remoting;

namespace Collector
{
    [ConstructClass(ConstructType.Event)]
    public class HostNameResolutionArgs : IHostNameResolutionArgs
    {
        private string hostId;
        private int hostKey;
        private string aliasName;
        private string hostName;
        string IHost.HostID => hostId;
        string IHost.AliasName => aliasName;
        string IHost.HostName => hostName;
        int IHostNameResolutionArgs.HostCount => hostKey;
        string IHostNameResolutionArgs.OutName => hostName;
        public string HostId() => hostId;
        public void HostId(string f) => hostId = f;
        public int HostKey() => hostKey;
        public void HostKey(int f) => hostKey = f;
        public string AliasName() => aliasName;
        public void AliasName(string f) => aliasName = f;
        public string HostName() => hostName;
        public void HostName(string f) => hostName = f;
        public HostNameResolutionArgs(IHost f)
        {
            HostId(f.HostID);
            AliasName(f.AliasName);
            HostName(f.HostName);
        }
        public HostNameResolutionArgs()
        {

        }
    }
}
