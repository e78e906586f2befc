/*
 * Three ways to reach the server: Local 0, Service 1, TCP 2.
 */
using System.Reflection;

namespace Seldevel.Controller;

[Obfuscation(ApplyToMembers = true)]
public enum ServerConnectionType
{
    Local,
    Service,
    TCP
};
