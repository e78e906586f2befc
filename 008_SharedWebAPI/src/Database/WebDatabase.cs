using System.IO;

namespace SharedWebAPI.Database
{
    /// <summary>Where the web interface keeps its own database (users, live-share links).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class WebDatabase
    {
        public const string FileName = "webinterface.db";

        public static string ConnectionString(string folder)
        {
            return "Data Source=" + Path.Combine(folder ?? ".", FileName);
        }
    }
}
