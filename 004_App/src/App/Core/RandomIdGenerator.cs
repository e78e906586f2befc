/*
 * Produces 17-character random identifiers by picking characters from an alphabet that the static
 * constructor loads once from the Messages string table. A single shared Random makes every pick,
 * and picks are independent, so two calls can return the same value.
 */
using System;
using System.Text;

namespace App.Core
{
    /// <summary>
    /// Utility routines.
    /// </summary>
    public static class RandomIdGenerator
    {
        /// <summary>
        /// Character source for random string generator.
        /// </summary>
        private static char[] _charSource;

        private static System.Random _random;

        /// <summary>
        /// Our string length, to follow the 17-length of 1234567-123456789
        /// </summary>
        private const int StringLength = 17;

        static RandomIdGenerator()
        {
            // Loaded once per process and indexed by every call, so the array must hold at least
            // 36 characters.
            _charSource = Localization.Messages.GetLiteral44().ToCharArray();
            _random = new System.Random();
        }

        /// <summary>
        /// Create a random string of <see cref="StringLength"/> length.
        /// </summary>
        /// <returns></returns>
        [Obsolete("This is not guaranteed unique. Instead, create a GUID and then do a ToBase32 on it (extension in Seldevel.Common")]
        public static string GenerateId()
        {
            var builder = new StringBuilder(StringLength);
            // Each of the 17 positions is drawn independently, and Next(36) yields an index from 0
            // to 35.
            for (var i = 0; i < StringLength; i++)
                builder.Append(_charSource[_random.Next(36)]);
            return builder.ToString();
        }
    }
}
