/*
 * Converts GUID strings to and from a Base32 text form. Encoding parses the GUID and passes the 16
 * bytes from ToByteArray to Base32.ToBase32. Decoding turns the Base32 text back into bytes and
 * rebuilds the GUID from them. Decode and Encode only forward to these two methods.
 */
using System;

namespace App.Core
{
    /// <summary>
    /// Extension methods for transforming  guids to and from base32 encoding.
    /// </summary>
    public static class EncodedIdConverter
    {
        /// <summary>
        /// Translates a Base32 string to a Guid.
        /// </summary>
        /// <param name="base32Guid">The base32 unique identifier.</param>
        /// <returns></returns>
        public static string DecodeToGuid(string base32Guid)
        {
            var guid = Base32.FromBase32(base32Guid);
            // Only a 16-byte result can form a Guid. Any other length returns a fixed string-table
            // literal instead of throwing.
            if (guid.Length == 16)
            {
                // The Guid(byte[]) constructor reads bytes in the same order that ToByteArray
                // writes them. So encoding then decoding gives back the same GUID, in lowercase
                // hyphenated D format.
                var g = new Guid(guid);
                return g.ToString();
            }
            return Localization.Messages.GetLiteral11();
        }

        /// <summary>
        /// Translates a Guid to a Base32 string.
        /// </summary>
        /// <param name="stdGuid">The std unique identifier.</param>
        /// <returns></returns>
        public static string EncodeGuid(string stdGuid)
        {
            try
            {
                var guid = Guid.Parse(stdGuid);
                return Base32.ToBase32(guid.ToByteArray());
            }
            catch (Exception e)
            {
                // Every failure, from a null or malformed input to an encoding error, is wrapped
                // in a plain Exception whose message starts with the input text.
                throw new Exception(stdGuid + Localization.Messages.GetLiteral47(), e);
            }
        }

        /// <summary>
        /// Converts a Base32 GUID to its standard GUID form - straightforward in the string form
        /// </summary>
        /// <param name="base32Guid"></param>
        /// <returns></returns>
        public static string Decode(string base32Guid)
        {
            return EncodedIdConverter.DecodeToGuid(base32Guid);
        }

        /// <summary>
        /// Converts a std GUID to a base32 GUID.
        /// </summary>
        /// <param name="stdGuid"></param>
        /// <returns></returns>
        public static string Encode(string stdGuid)
        {
            return EncodedIdConverter.EncodeGuid(stdGuid);
        }
    }
}
