using System.Net;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace B
{
    /// <summary>
    /// Decides the session manager's last column for a stored session: whether the session can
    /// follow its target's address (dynamic DNS applies to a local session traced by host name),
    /// and otherwise the text shown there: the sentinel that runs the session, or the address traced.
    /// </summary>
    public static class SessionDnsResolver
    {
        public static string A(ISessionSnapshot session, out bool supportsDynamicDns)
        {
            var target = session.Target ?? string.Empty;
            bool byName = target.Length > 0 && !IPAddress.TryParse(target, out _);
            supportsDynamicDns = session.Mode == CollectorMode.Local && byName;
            if (session.Mode != CollectorMode.Local && !string.IsNullOrEmpty(session.HubSentinelID))
                return session.HubSentinelID;
            return target;
        }
    }
}
