using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// One entry of a batch of completed traces the ping server raises (<see cref="Events.BatchTraceHandler"/>,
    /// IPingServer.BatchTraceCompleteAsync). No caller in the program reads its members yet.
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IBatchTraceCompleteArgs
    {
    }
}
