/*
 * Reports a route change for one collection, listing the affected host IDs.
 */
using System;
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IRouteChangeEventArgs
    {
        [Member(1)]
        string CollectionID { get; set; }

        [Member(2)]
        Int32[] HostIDs { get; set; }
    }
}
