using Seldevel.PacketGenerator;

namespace SharedWebAPI.Models
{
    /// <summary>A packet type (ICMP, UDP, TCP generator) offered by the ping server.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class PacketGenInfoDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }

        public PacketGenInfoDTO()
        {
        }

        public PacketGenInfoDTO(IPacketGenInfo info)
        {
            ID = info?.ID;
            Name = info?.Name;
        }
    }
}
