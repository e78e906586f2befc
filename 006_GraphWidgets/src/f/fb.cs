using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace f
{
    /// <summary>Lines about the ping server's data folder for a support ticket: the files in it, and the disk it is on.</summary>
    public static class fb
    {
        /// <summary>The files of the data folder with their sizes and last changes; empty when it does not exist.</summary>
        public static Task<string> a(string dataDirectory, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(dataDirectory) || !Directory.Exists(dataDirectory))
                    return string.Empty;
                var lines = new DirectoryInfo(dataDirectory).EnumerateFiles("*", SearchOption.TopDirectoryOnly)
                    .OrderBy(file => file.Name, StringComparer.Ordinal)
                    .Select(file =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return file.Name + " " + file.Length + " " + file.LastWriteTimeUtc.ToString("o");
                    })
                    .ToList();
                return nameof(dataDirectory) + "=" + dataDirectory + Environment.NewLine + string.Join(Environment.NewLine, lines);
            }, cancellationToken);
        }

        /// <summary>The free and total space of the disk the data folder is on; empty when it does not exist.</summary>
        public static Task<string> B(string dataDirectory, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(dataDirectory) || !Directory.Exists(dataDirectory))
                    return string.Empty;
                var drive = new DriveInfo(Path.GetFullPath(dataDirectory));
                return nameof(DriveInfo) + "=" + drive.Name + " " + drive.AvailableFreeSpace + "/" + drive.TotalSize;
            }, cancellationToken);
        }
    }
}
