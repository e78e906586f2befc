/*
 * Settings contract that IPingServer inherits: it returns metadata by type or generator name, a
 * new server config and all configurations, and saves edited MetaSettings.
 */
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Settings;
using MetaUI;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IPingServerSettings
    {
        IMetaStuff GetSettingMetaUI(string metaUIType);

        MetaSettings GetNewServerConfig();

        IMetaStuff GetPacketTypeMeta(string genName);

        Task SaveMetaSettingsAsync(MetaSettings settings);

        IBaseConfiguration[] GetConfigurations();
    }
}
