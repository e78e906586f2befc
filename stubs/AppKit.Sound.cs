// Stand-in for macOS AppKit's NSSound (the host, not available here): a sound read from a file. There is
// no audio output: Play marks the sound as playing and counts the plays, so a caller can see it was asked.
using System.IO;
using Foundation;

namespace AppKit
{
    public class NSSound : NSObject
    {
        public NSSound(string path, bool byReference)
        {
            Path = path;
            Loaded = File.Exists(path);
        }

        public string Path { get; }

        public bool Loaded { get; }

        public bool IsPlaying { get; private set; }

        public static int PlayCount { get; private set; }

        public bool Play()
        {
            if (!Loaded)
                return false;
            IsPlaying = true;
            PlayCount++;
            return true;
        }

        public bool Stop()
        {
            bool was = IsPlaying;
            IsPlaying = false;
            return was;
        }
    }
}
