// Stand-in for macOS AppKit's NSSavePanel (the host's save dialog, not available here). Nobody is there to
// choose a file: the panel answers Cancel, unless NSSavePanel.Responder (a test or a scripted user) returns
// the path to save to.
using System;
using Foundation;

namespace AppKit
{
    public class NSSavePanel : NSObject
    {
        /// <summary>Chooses the path (null: Cancel).</summary>
        public static Func<NSSavePanel, string> Responder { get; set; }

        public static NSSavePanel SavePanel => new NSSavePanel();

        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string NameFieldStringValue { get; set; } = string.Empty;
        public string[] AllowedFileTypes { get; set; } = Array.Empty<string>();
        public bool CanCreateDirectories { get; set; } = true;
        public bool ExtensionHidden { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl Url { get; private set; }

        private nint Answer()
        {
            var path = Responder?.Invoke(this);
            if (string.IsNullOrEmpty(path))
            {
                Url = null;
                return 0;
            }
            Url = NSUrl.FromFilename(path);
            return 1;
        }

        public nint RunModal() => Answer();

        // The answer comes back on the main thread after the sheet "closes".
        public void BeginSheet(NSWindow window, Action<nint> onEnded)
        {
            var response = Answer();
            MainLoop.Post(() => onEnded?.Invoke(response));
        }
    }
}
