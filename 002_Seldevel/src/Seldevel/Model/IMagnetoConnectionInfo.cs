/*
 * Status of the link to Magneto: connection state, count of open Magneto sessions, the last
 * connection error text and the Magneto unique ID.
 */
using Remoting;
using MagHubClient;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IMagnetoConnectionInfo
    {
        [Member(1)]
        MagHubClientConnectionState ConnectionState { get; set; }
        [Member(2)]
        int OpenMagnetoSessions { get; set; }
        [Member(3)]
        string LastConnectionErrorMessage { get; set; }
        [Member(4)]
        string MagnetoUniqueId { get; set; }
    }
}
