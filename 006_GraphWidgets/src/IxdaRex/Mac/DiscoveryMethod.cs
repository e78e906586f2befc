using System;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>One way of finding devices, with its check box state in the discovery window.</summary>
    public class DiscoveryMethod
    {
        private readonly Action<DiscoveryMethod> enabledToggled;
        private bool enabled = true;

        public DiscoveryMethod(DiscoveryProtocol protocol, string name, Action<DiscoveryMethod> enabledToggled)
        {
            Protocol = protocol;
            Name = name;
            this.enabledToggled = enabledToggled;
        }

        public DiscoveryProtocol Protocol { get; }

        public string Name { get; }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                enabledToggled?.Invoke(this);
            }
        }
    }
}
