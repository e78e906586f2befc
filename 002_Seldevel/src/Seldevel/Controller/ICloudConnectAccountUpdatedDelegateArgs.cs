using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ICloudConnectAccountUpdatedDelegateArgs
    {
    }
}
