// Stand-in for macOS AppKit's NSOpenPanel (the host's open dialog, not available here). Nobody is there to
// choose a file: the panel answers Cancel, unless NSOpenPanel.Responder (a test or a scripted user) returns
// the paths chosen.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSOpenPanel : NSObject
    {
        /// <summary>Chooses the paths (null or none: Cancel).</summary>
        public static Func<NSOpenPanel, string[]> Responder { get; set; }

        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string[] AllowedFileTypes { get; set; } = Array.Empty<string>();
        public bool AllowsMultipleSelection { get; set; }
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl[] Urls { get; private set; } = Array.Empty<NSUrl>();
        public NSUrl Url => Urls.FirstOrDefault();

        public nint RunModal()
        {
            var paths = Responder?.Invoke(this);
            if (paths == null || paths.Length == 0)
            {
                Urls = Array.Empty<NSUrl>();
                return 0;
            }
            Urls = (AllowsMultipleSelection ? paths : paths.Take(1)).Select(NSUrl.FromFilename).ToArray();
            return 1;
        }
    }
}
