using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// One entry of a quality-changed batch the ping server raises (<see cref="Events.QualityChangedHandler"/>,
    /// IPingServer.QualityChangedBatchEventAsync). No caller in the program reads its members yet.
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IQualityChangedEvent
    {
    }
}
