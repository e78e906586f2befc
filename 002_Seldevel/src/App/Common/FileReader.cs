using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace App.Common
{
    /// <summary>Reads the script files of a directory as one text.</summary>
    public static class FileReader
    {
        /// <summary>
        /// The files of the directory (and of its subdirectories when <paramref name="recursive"/>),
        /// in path order, joined by new lines. A file still being written is retried briefly.
        /// </summary>
        public static string A(string directory, bool recursive)
        {
            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var files = Directory.GetFiles(directory, "*", option).OrderBy(f => f, StringComparer.Ordinal);
            var text = new StringBuilder();
            foreach (var file in files)
            {
                text.Append(ReadShared(file));
                text.Append('\n');
            }
            return text.ToString();
        }

        private static string ReadShared(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream))
                        return reader.ReadToEnd();
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}
