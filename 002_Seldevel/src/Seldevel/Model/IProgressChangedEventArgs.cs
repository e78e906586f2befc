/*
 * Progress update as a float percentage plus a status message.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IProgressChangedEventArgs
    {
        [Member(1)]
        float ProgressPercent { get; set; }
        [Member(2)]
        string StatusMessage { get; set; }
    }
}
