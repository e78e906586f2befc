using System;

namespace HubServer
{
    /// <summary>The file is not a squad file this version can read (another format or a later version).</summary>
    public class SquadFileNotSupportedException : Exception
    {
        public SquadFileNotSupportedException(string path, Exception inner = null)
            : base(path, inner)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
