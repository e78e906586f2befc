using System;
using System.IO;
using System.Linq;
using System.Text;

namespace A
{
    /// <summary>
    /// Turns text into file names and paths the file system accepts.
    /// </summary>
    public static class PathFormatter
    {
        private static readonly char[] InvalidFileNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

        /// <summary>Replaces (or, when <paramref name="remove"/>, drops) each character of name that is illegal or in extraIllegal.</summary>
        public static string FilenameEncode(string name, char[] extraIllegal, bool remove)
        {
            if (string.IsNullOrEmpty(name))
                return name ?? string.Empty;
            var result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                bool illegal = char.IsControl(c) || InvalidFileNameChars.Contains(c) || (extraIllegal != null && extraIllegal.Contains(c));
                if (!illegal)
                    result.Append(c);
                else if (!remove)
                    result.Append('_');
            }
            return result.ToString().Trim();
        }

        /// <summary>Makes the file name part of a path legal, keeping its folder.</summary>
        public static string MakeValidFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path ?? string.Empty;
            string folder = Path.GetDirectoryName(path);
            string name = FilenameEncode(Path.GetFileName(path), null, false);
            return string.IsNullOrEmpty(folder) ? name : Path.Combine(folder, name);
        }

        /// <summary>
        /// The full path of a path: '~' is the home folder, a relative path is taken under baseFolder
        /// (the user's documents when null); when makeValid the file name is made legal.
        /// </summary>
        public static string GetFullPath(string path, string baseFolder, bool makeValid)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException(nameof(path));
            string expanded = path.Trim();
            if (expanded == "~" || expanded.StartsWith("~/", StringComparison.Ordinal))
                expanded = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), expanded.Length > 2 ? expanded.Substring(2) : string.Empty);
            if (!Path.IsPathRooted(expanded))
                expanded = Path.Combine(baseFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), expanded);
            expanded = Path.GetFullPath(expanded);
            return makeValid ? MakeValidFilePath(expanded) : expanded;
        }
    }
}
