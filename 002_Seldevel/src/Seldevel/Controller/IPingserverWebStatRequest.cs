/*
 * One stats query, an ID plus a Start to End window; IPingServer.GetTraceStatsByWebRequestsAsync
 * takes an array of them.
 */
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IPingserverWebStatRequest
    {
        [Member(1)]
        string ID { get; set; }
        [Member(2)]
        DateTime Start { get; set; }
        [Member(3)]
        DateTime End { get; set; }
    }
}
