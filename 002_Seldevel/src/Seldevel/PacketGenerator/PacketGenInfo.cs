using System;
using App.Networking;
using Newtonsoft.Json.Linq;
using Seldevel.Licensing;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// A registered packet generator: what it is (ID, name, packet type, licence it needs) and how
    /// to create it, its settings and the meta description of its settings.
    /// </summary>
    public class PacketGenInfo : IPacketGenInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public GenericPacketType GenericPacketType { get; set; }

        public LicenseStatusMode RequiredLicenseMode { get; set; }

        public Func<PacketGenInfo, IPacketGenerator> CreateGenerator { get; set; }

        public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; set; }

        public MetaStuffFactory SettingMetaFactory { get; set; }

        /// <summary>The package manifest of a scripted generator.</summary>
        public JObject OtherParameters { get; set; }
    }
}
