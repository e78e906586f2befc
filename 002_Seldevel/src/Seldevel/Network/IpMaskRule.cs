using System;
using System.Net;
using App.Core;

namespace Seldevel.Network
{
    /// <summary>
    /// An IP mask an alert matches addresses against (a route hop, a host bound by mask): the text
    /// the user entered, parsed as an <see cref="IpMask"/>.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class IpMaskRule
    {
        private readonly IpMask mask;
        private readonly string text;

        private IpMaskRule(IpMask mask, string text)
        {
            this.mask = mask;
            this.text = text;
        }

        public static IpMaskRule Create(string maskText)
        {
            if (maskText == null)
                throw new ArgumentNullException(nameof(maskText));
            string trimmed = maskText.Trim();
            return new IpMaskRule(IpMask.Parse(trimmed), trimmed);
        }

        public static bool TryCreate(string maskText, out IpMaskRule rule)
        {
            rule = null;
            if (string.IsNullOrWhiteSpace(maskText) || !IpMask.TryParse(maskText.Trim(), out IpMask parsed))
                return false;
            rule = new IpMaskRule(parsed, maskText.Trim());
            return true;
        }

        public bool IsMatch(IPAddress address)
        {
            return address != null && mask.Contains(address);
        }

        /// <summary>The mask as entered; it is what storage keeps and <see cref="Create"/> reads back.</summary>
        public override string ToString()
        {
            return text;
        }
    }
}
