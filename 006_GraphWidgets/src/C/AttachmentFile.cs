namespace C
{
    /// <summary>A file of the machine attached to a support report: its name in the archive and its path.</summary>
    public class AttachmentFile
    {
        public AttachmentFile(string entryName, string path)
        {
            EntryName = entryName;
            Path = path;
        }

        public string EntryName { get; }

        public string Path { get; }
    }
}
