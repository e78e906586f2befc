// Stands in for LetsMove (the macOS library that moves the application bundle into
// /Applications and relaunches it), as the application binds it. There is no application
// bundle to move on this host: a move is never needed and nothing is moved; the requests made
// are kept so they can be seen.
using System.Collections.Generic;
using Security;

namespace AppShell
{
    public static class LetsMove
    {
        public enum MoveResult
        {
            NotMoved,
            Moved,
            Cancelled,
            Failed,
        }

        public static bool OnlyUseLocalAppsIfPreviouslyInstalled { get; set; }

        public static bool UseBundleNameForDestination { get; set; }

        /// <summary>The bundles asked to be relaunched and to be deleted or trashed, in order.</summary>
        public static List<string> Relaunched { get; } = new List<string>();

        public static List<string> Trashed { get; } = new List<string>();

        public static MoveResult MoveToApplicationsFolderIfNecessary(ref Authorization authorization, bool moveSilently, bool deleteOld, bool relaunch)
            => MoveResult.NotMoved;

        public static MoveResult ForceMove(string destination, Authorization authorization, bool moveSilently, bool deleteOld, bool relaunch)
            => MoveResult.NotMoved;

        public static void DeleteOrTrash(string path)
        {
            lock (Trashed)
                Trashed.Add(path);
        }

        public static void Relaunch(string path)
        {
            lock (Relaunched)
                Relaunched.Add(path);
        }
    }
}
