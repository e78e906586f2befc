using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace HubServer
{
    /// <summary>Opens a squad file written by <see cref="LocalSquad"/>.</summary>
    public static class SquadFileReader
    {
        /// <summary>
        /// Reads the file (a file of another format or a later version throws
        /// <see cref="SquadFileNotSupportedException"/>) and returns the opening, which runs when its
        /// progress is awaited: with <paramref name="startNewSquad"/> the ping server starts a new
        /// squad named as the saved one, else the windows are reopened in the running squad. A layout
        /// that can't be read is reported through <paramref name="onError"/> and no windows are reopened.
        /// </summary>
        public static async Task<OpenedWorkspace> OpenAsync(IPingServer server, string path, bool startNewSquad, Action<Exception> onError)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            SquadFile file;
            try
            {
                file = JsonConvert.DeserializeObject<SquadFile>(await File.ReadAllTextAsync(path).ConfigureAwait(false));
            }
            catch (JsonException ex)
            {
                throw new SquadFileNotSupportedException(path, ex);
            }
            if (file is null || file.Version < 1 || file.Version > SquadFile.CurrentVersion || file.SquadGuid == Guid.Empty)
                throw new SquadFileNotSupportedException(path);

            return new OpenedWorkspace(events => LoadAsync(server, file, startNewSquad, onError, events));
        }

        private static async Task<LoadedWorkspace> LoadAsync(IPingServer server, SquadFile file, bool startNewSquad, Action<Exception> onError, WorkspaceOpenEvents events)
        {
            var token = events.Cancellation.Token;
            events.RaiseTitle(file.Description);
            events.RaiseProgress(0);

            ISquad squad;
            if (startNewSquad)
                squad = await server.StartNewSquad(file.Description).ConfigureAwait(false);
            else
                squad = await server.GetRunningSquadAsync().ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            events.RaiseProgress(50);

            var state = WorkspaceState.Create(squad, file.Layout);
            WindowStatesLayout layout = null;
            if (file.Layout is not null)
            {
                try
                {
                    layout = state.ReadWindowLayout();
                }
                catch (Exception ex)
                {
                    onError?.Invoke(ex);
                }
            }
            token.ThrowIfCancellationRequested();
            events.RaiseProgress(100);
            return new LoadedWorkspace { State = state, Layout = layout };
        }
    }
}
