using System;

namespace Remoting
{
    /// <summary>
    /// The base of an object served to clients (ping server, collectors, summaries...). It registers
    /// itself with its server transport under its contract id; a singleton takes its name as the id,
    /// other services get a new unique id (which owners may replace, e.g. with a collector id).
    /// With no transport given it is served in process (<see cref="InProcessTransport.Default"/>).
    /// </summary>
    public abstract class RemotableService : RemotableBase
    {
        protected RemotableService(IServerTransport transport, string name, bool singleton)
        {
            Transport = transport ?? InProcessTransport.Default;
            Name = name;
            IsSingleton = singleton;
            base.ContractID = singleton && !string.IsNullOrEmpty(name) ? name : Guid.NewGuid().ToString("N");
            Transport.Register(this);
        }

        public IServerTransport Transport { get; }

        public string Name { get; }

        public bool IsSingleton { get; }

        public override string ContractID
        {
            get => base.ContractID;
            set
            {
                if (base.ContractID == value)
                    return;
                Transport.Unregister(this);
                base.ContractID = value;
                if (!IsDisposed)
                    Transport.Register(this);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            Transport.Unregister(this);
            base.Dispose();
        }
    }
}
