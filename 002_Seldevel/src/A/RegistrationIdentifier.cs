using System;
using System.IO;
using Seldevel.Utils;

namespace A
{
    /// <summary>
    /// This installation's identifier at the hub: made once, then kept in the user's
    /// application data folder (the folder can be set, e.g. by tests).
    /// </summary>
    public static class RegistrationIdentifier
    {
        static readonly object gate = new object();
        static string cached;

        public static string Folder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), nameof(Seldevel));

        public static string Get()
        {
            lock (gate)
            {
                if (cached != null)
                    return cached;
                string file = Path.Combine(Folder, nameof(RegistrationIdentifier));
                try
                {
                    if (File.Exists(file))
                    {
                        string stored = File.ReadAllText(file).Trim();
                        if (stored.Length > 0)
                            return cached = stored;
                    }
                    Directory.CreateDirectory(Folder);
                    cached = GuidExtensions.NewBase32Guid();
                    File.WriteAllText(file, cached);
                }
                catch (IOException)
                {
                    cached ??= GuidExtensions.NewBase32Guid();
                }
                catch (UnauthorizedAccessException)
                {
                    cached ??= GuidExtensions.NewBase32Guid();
                }
                return cached;
            }
        }
    }
}
