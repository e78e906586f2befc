using System.Threading.Tasks;

namespace Sessions
{
    public partial class SessionService
    {
        /// <summary>Brings every stored session's database to the current schema: opening a store migrates it.</summary>
        public async Task StartFlexMigrationAsync()
        {
            foreach (string sessionId in await GetSessionIdsAsync())
                await GetStoreAsync(sessionId);
        }
    }
}
