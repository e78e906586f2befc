using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A session's dynamic-DNS mode changed.</summary>
    public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
    {
        public DynamicDnsMode OldMode { get; set; }

        public DynamicDnsMode NewMode { get; set; }
    }
}
