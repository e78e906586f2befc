using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Persistence;

namespace HubServer
{
    /// <summary>
    /// A saved workspace: the squad it belongs to and the window layout (kept as JSON, so
    /// layouts of earlier formats can still be read). The last one saved is kept in one file.
    /// </summary>
    public class WorkspaceState
    {
        public Guid SquadGuid { get; set; }

        public string SquadDescription { get; set; }

        public DateTime SavedAt { get; set; }

        public JObject Layout { get; set; }

        public static WorkspaceState Create(ISquad squad, JObject layout)
        {
            return new WorkspaceState
            {
                SquadGuid = squad?.Guid ?? Guid.Empty,
                SquadDescription = squad?.Description,
                SavedAt = DateTime.UtcNow,
                Layout = layout
            };
        }

        /// <summary>Writes the workspace to the file (through a temporary file, so a crash leaves the old one).</summary>
        public void Save(string path)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(temporary, path, true);
        }

        /// <summary>Reads the workspace saved in the file; null when there is none.</summary>
        public static WorkspaceState Load(string path)
        {
            if (!File.Exists(path))
                return null;
            return JsonConvert.DeserializeObject<WorkspaceState>(File.ReadAllText(path));
        }

        /// <summary>
        /// The workspace saved in the file when it belongs to the squad, else null. A file that
        /// can't be read is reported and treated as none.
        /// </summary>
        public static WorkspaceState FindForSquad(ISquad squad, string path, Action<Exception> onError)
        {
            try
            {
                var workspace = Load(path);
                if (workspace != null && squad != null && workspace.SquadGuid == squad.Guid)
                    return workspace;
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
            return null;
        }
    }
}
