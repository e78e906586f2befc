/*
 * Lists the columns of a device table, each labelled for display through its Display attribute.
 * Values are implicit from 0 in declaration order, so reordering the members changes them.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Seldevel.NetworkDiscovery
{
    [Obfuscation(ApplyToMembers=true)]
    public enum DeviceInfoColumnType
    {
        [Display(Name = "IP")] IP,
        [Display(Name = "MAC Address")] MacAddr,
        [Display(Name = "MAC Vendor")] MacVender,
        [Display(Name = "Hostname")] Hostname,
        [Display(Name = "Ping")] PingLatency,
        [Display(Name = "Protocols")] Protocols,
        [Display(Name = "Description")] Descriptions,
    }
}
