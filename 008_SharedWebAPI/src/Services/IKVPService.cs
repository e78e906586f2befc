/*
 * Declares an asynchronous key-value store partitioned by KVPType: read one value by name, write
 * one reporting success, or list a type's entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedWebAPI.Services
{
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public interface IKVPService
    {
        Task<string> GetKeyValue(KVPType Type, string KeyName);

        Task<bool> SetKeyValue(KVPType Type, string KeyName, string value);
        Task<IEnumerable<IKVPValueEntry>> GetAllKeys(KVPType Type);
    }
}
