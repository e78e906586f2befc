using System.Globalization;

namespace HubServer
{
    public static class FormatExtensions
    {
        /// <summary>The text with its placeholders filled (invariant culture); without arguments the text as it is.</summary>
        public static string DoFormat(this string format, params object[] args)
        {
            if (format == null)
                return string.Empty;
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
