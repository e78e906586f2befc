/*
 * Carries the old and new SessionPersistenceMode of a session, so a handler can see which
 * transition happened.
 */
using Remoting;
using System.Reflection;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISessionPersistenceModeChangedEventArgs
    {
        [Member(1)]
        SessionPersistenceMode OldMode { get; set; }

        [Member(2)]
        SessionPersistenceMode NewMode { get; set; }
    }
}
