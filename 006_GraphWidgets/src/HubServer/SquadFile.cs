using System;
using Newtonsoft.Json.Linq;

namespace HubServer
{
    /// <summary>
    /// The contents of a saved squad file: the squad it was saved from and the window layout of
    /// its workspace (the same JSON the last-saved workspace keeps). Written by
    /// <see cref="LocalSquad"/>, read by <see cref="SquadFileReader"/>.
    /// </summary>
    public class SquadFile
    {
        /// <summary>The format of the file; a reader refuses versions it doesn't know.</summary>
        public const int CurrentVersion = 1;

        public int Version { get; set; } = CurrentVersion;

        public Guid SquadGuid { get; set; }

        public string Description { get; set; }

        public DateTime SavedAt { get; set; }

        public JObject Layout { get; set; }
    }
}
