using System;
using System.IO;

namespace TraceWindows
{
    /// <summary>Process-level helpers of the reports and the helper install: the standard error stream and file modes.</summary>
    public static class ErrorSource
    {
        /// <summary>Writes the line to the process's standard error.</summary>
        public static void A(string line)
        {
            try
            {
                Console.Error.WriteLine(line);
            }
            catch
            {
            }
        }

        /// <summary>Sets the file's Unix permission bits (e.g. 493 = rwxr-xr-x).</summary>
        public static void SetMode(string path, int mode)
        {
            if (OperatingSystem.IsWindows())
                return;
            File.SetUnixFileMode(path, (UnixFileMode)(mode & 0xFFF));
        }
    }
}
