/*
 * Wraps the outcome of opening a squad in one Status. The enum below numbers Success 0,
 * SquadNotFound 1 and AlreadyOpen 2, so an unset status reads as Success.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IOpenSquadResult
    {
        [Member(1)]
        OpenSquadResultStatus Status { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public enum OpenSquadResultStatus
    {
        Success,
        SquadNotFound,
        AlreadyOpen
    }
}
