/*
 * Void callback that receives the squad entry that started running.
 */
using Seldevel.Persistence;

namespace Events2
{
    public delegate void SquadStartedRunningHandler(ISquad squadEntry);
}
