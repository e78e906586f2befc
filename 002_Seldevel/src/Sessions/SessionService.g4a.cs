using System.Linq;
using System.Threading.Tasks;
using App.Networking;
using Seldevel.Persistence;

namespace Sessions
{
    public partial class SessionService
    {
        /// <summary>The stored options of a collector's session (null when none is stored).</summary>
        public Task<ICollectorOptions> LoadCollectorOptionsAsync(string collectorId, bool readOnly) => OpenSession(collectorId, readOnly);

        /// <summary>Deletes the stored session of a collector.</summary>
        public Task DeleteCollectorAsync(string collectorId) => DeleteSession(collectorId);

        /// <summary>The target address the collector's session traces (null when no session is stored).</summary>
        public async Task<string> GetCollectorAddressAsync(string collectorId)
        {
            ISessionSnapshot snapshot = await GetSnapshot(collectorId);
            return snapshot?.Target;
        }

        /// <summary>The squads and the sessions routed into them.</summary>
        public ISquadService GetRoutes() => GetDiagnostics();
    }
}

namespace App.Networking
{
    public static class SquadServiceSessionRemoval
    {
        /// <summary>Takes a session out of a squad.</summary>
        public static async Task RemoveAsync(this ISquadService squads, string sessionId, int squadDbId)
        {
            ISquadSession[] sessions = await squads.GetSquadSessionsAsync(squadDbId);
            foreach (ISquadSession session in sessions.Where(s => s.SessionID == sessionId))
            {
                await squads.DeleteSquadSessionAsync(session.DbID);
            }
        }
    }
}
