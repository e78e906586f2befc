using System.IO;
using System.Globalization;

namespace App.Core
{
    public class FileSize
    {
        public static string Format(long bytes, int decimalPlaces = 2, string space = " ")
        {
            double actualSize = bytes;
            string[] units = { Messages.N(), Messages.n(), Messages.O(), Messages.o(), Messages.P() };
            int i = 0;
            for (; actualSize >= 1024 && i < units.Length - 1; i++, actualSize /= 1024) { }
            return actualSize.ToString(string.Format(Messages.p(), decimalPlaces), CultureInfo.InvariantCulture) + space + units[i];
        }
        public static string Format(DirectoryInfo dInfo, int decimalPlaces = 2, string space = " ")
        {
            long size = 0;
            // Add file sizes.
            DirectoryInfo[] dirs = dInfo.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                try
                {
                    FileInfo[] fis = dir.GetFiles();
                    fis.ForEach(p => size += p.Length);
                }
                catch { }
            }
            return Format(size, decimalPlaces, space);
        }
    }
}
