using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A session's persistence mode changed.</summary>
    public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
    {
        public SessionPersistenceMode OldMode { get; set; }

        public SessionPersistenceMode NewMode { get; set; }
    }
}
