using System;
using System.Text;

namespace Identifiers
{
    /// <summary>
    /// Turns a local unique ID (a summary's) into the form used in web IDs and URLs and back:
    /// URL-safe base64 of its UTF-8 bytes, without padding. Decrypt, B and
    /// GetLocalIDFromRemote read a web form; Encode, b and GetRemoteIDFromLocal write one.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class IdCodec
    {
        public static string Encode(string localId)
        {
            if (string.IsNullOrEmpty(localId))
                return localId;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(localId)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decrypt(string remoteId)
        {
            if (string.IsNullOrEmpty(remoteId))
                return remoteId;
            string s = remoteId.Replace('-', '+').Replace('_', '/');
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            try
            {
                // Only a true encoding decodes: text that does not encode back to the same web form
                // (a plain ID, a summary number) is given back as it is.
                string local = Encoding.UTF8.GetString(Convert.FromBase64String(s));
                return Encode(local) == remoteId ? local : remoteId;
            }
            catch (FormatException)
            {
                return remoteId;
            }
        }

        public static string B(string remoteId) => Decrypt(remoteId);

        public static string b(string localId) => Encode(localId);

        public static string GetLocalIDFromRemote(string remoteId) => Decrypt(remoteId);

        public static string GetRemoteIDFromLocal(string localId) => Encode(localId);

        public static string GetRemoteIDFromLocal(long localId) => Encode(localId.ToString());
    }
}
