using System.Net;

namespace Seldevel.Controller
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class IPHelper
    {
        /// <summary>True when the text is an IP address (v4 or v6), given back in <paramref name="address"/>.</summary>
        public static bool IsValid(string text, out IPAddress address)
        {
            address = null;
            return !string.IsNullOrWhiteSpace(text) && IPAddress.TryParse(text.Trim(), out address);
        }
    }
}
