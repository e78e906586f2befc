using System.Reflection;

namespace Seldevel.Licensing
{
    /// <summary>
    /// What a licence key string parses to before it is sent for validation: the normalised key and
    /// whether it must be checked with the licence server (every key must: no key is trusted locally).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class KeyApplyResult
    {
        public KeyApplyResult(string key, bool serverCheckRequired)
        {
            Key = key;
            ServerCheckRequired = serverCheckRequired;
        }

        public string Key { get; }

        public bool ServerCheckRequired { get; }

        /// <summary>True when the key needs the licence server's answer.</summary>
        public bool e() => ServerCheckRequired;
    }
}
