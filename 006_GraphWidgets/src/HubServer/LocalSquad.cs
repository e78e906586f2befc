using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Persistence;

namespace HubServer
{
    /// <summary>Saves the running squad and its window layout to a squad file the user chose.</summary>
    public static class LocalSquad
    {
        public static async Task SaveAsNewAsync(IPingServer server, ISquad squad, JObject layout, string path, ILicense license, CancellationToken token)
        {
            if (squad is null)
                throw new ArgumentNullException(nameof(squad));
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            token.ThrowIfCancellationRequested();

            // Ask the ping server for the squad as it is now: it may have been renamed since the
            // caller got it.
            var running = server is null ? null : await server.GetRunningSquadAsync().ConfigureAwait(false);
            if (running is not null && running.Guid == squad.Guid)
                squad = running;

            var saved = (JObject)layout?.DeepClone() ?? new JObject();
            // Summary windows belong to the professional mode; without it they aren't saved.
            if (license is null || !license.IsProMode())
                saved.Remove(nameof(WindowStatesLayout.SummaryWindows));

            var file = new SquadFile
            {
                SquadGuid = squad.Guid,
                Description = squad.Description,
                SavedAt = DateTime.UtcNow,
                Layout = saved
            };
            token.ThrowIfCancellationRequested();

            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            string temporary = path + ".tmp";
            await File.WriteAllTextAsync(temporary, JsonConvert.SerializeObject(file, Formatting.Indented), token).ConfigureAwait(false);
            File.Move(temporary, path, true);
        }
    }
}
