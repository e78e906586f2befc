using System;
using System.Net;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    /// <summary>A session's persistence mode changed.</summary>
    public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
    {
        public SessionPersistenceMode OldMode { get; set; }

        public SessionPersistenceMode NewMode { get; set; }
    }
}
