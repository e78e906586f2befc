/*
 * A target host with ID, address, name and alias as numbered members, and HostID alone also
 * carries HostMember. The display-name getters, ToText and IsEmpty carry no Member ordinal.
 */
using System;
using System.Net;
using Remoting;
using System.Reflection;
using Events2;
using Seldevel.Controller;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IHost
    {
        [Member(1), HostMember]
        Int32 HostID { get; set; }

        [Member(2)]
        IPAddress IPAddress { get; set; }

        [Member(3)]
        string HostName { get; set; }

        [Member(4)]
        String AliasName { get; set; }

        String PreferredName { get; }

        string FullDisplayName { get; }

        string ToText();

        Boolean IsEmpty();
    }
}
