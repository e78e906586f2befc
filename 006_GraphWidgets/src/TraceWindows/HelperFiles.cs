using System;
using System.IO;
using System.Reflection;
using Foundation;

namespace TraceWindows
{
    /// <summary>
    /// The files the helper service runs from, copied to the support folder at install: the program's
    /// executable (the service is the same program started in service mode), its main assembly and its
    /// runtime configuration.
    /// </summary>
    public class HelperFiles
    {
        /// <summary>The program's executable.</summary>
        public static string PrimaryFile() => NSBundle.MainBundle.ExecutablePath ?? Environment.ProcessPath;

        /// <summary>The program's main assembly.</summary>
        public static string SecondaryFile() => (Assembly.GetEntryAssembly() ?? typeof(HelperFiles).Assembly).Location;

        /// <summary>The runtime configuration the main assembly starts with.</summary>
        public static string TertiaryFile() => Path.ChangeExtension(SecondaryFile(), ".runtimeconfig.json");

        /// <summary>The folder the service runs from.</summary>
        public string Directory { get; }

        public HelperFiles(string directory)
        {
            Directory = directory;
        }

        /// <summary>The path of each helper file in this folder.</summary>
        public string[] GetPaths() => new[]
        {
            Path.Combine(Directory, Path.GetFileName(PrimaryFile())),
            Path.Combine(Directory, Path.GetFileName(SecondaryFile())),
            Path.Combine(Directory, Path.GetFileName(TertiaryFile()))
        };

        /// <summary>Whether every helper file is in this folder.</summary>
        public bool IsComplete() => Array.TrueForAll(GetPaths(), File.Exists);
    }
}
