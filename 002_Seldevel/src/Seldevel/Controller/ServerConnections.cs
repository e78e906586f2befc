/*
 * Named list type for ServerConnection objects that adds no members.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    public class ServerConnections : List<ServerConnection>
    {
    }
}
