/*
 * Pairs a finished command's name with its result, which is left as a raw JSON string.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISidekickCommandCompletedArgs
    {
        [Member(1)]
        string Command { get; set; }

        [Member(2)]
        string ResultJSON { get; set; }
    }
}
