using System.Collections.Generic;
using System.IO;
using Caching;
using Newtonsoft.Json;

namespace Seldevel.ImportExport
{
    /// <summary>
    /// The metadata block of a trace file (format 4.10 and later): what saved it, the target, the
    /// time zone and save time, whether latency fractions follow the hosts, and each host's
    /// custom column labels (a JSON object per host, in host order). Stored as one JSON string.
    /// </summary>
    public class PPMetadata
    {
        public decimal Version { get; set; }

        public ChartType Platform { get; set; }

        public string OS { get; set; }

        public string Build { get; set; }

        /// <summary>The target as the user entered it.</summary>
        public string OriginalTarget { get; set; }

        public string TargetIP { get; set; }

        public string TargetName { get; set; }

        public string TimeZone { get; set; }

        /// <summary>Minutes east of UTC of the times in the file.</summary>
        public int TimeOffset { get; set; }

        /// <summary>When the file was saved (a stored time, see BinaryHelpers.ToTimestamp).</summary>
        public double TimeOfSave { get; set; }

        /// <summary>A block of latency fractions follows the hosts.</summary>
        public bool LatencyFractions { get; set; }

        public List<string> HostsCustomValues { get; set; }

        public void WriteMetaData(BinaryWriter writer)
        {
            BinaryHelpers.WriteValue(writer, JsonConvert.SerializeObject(this));
        }

        public static PPMetadata ReadMetaData(BinaryReader reader)
        {
            PPMetadata metadata = JsonConvert.DeserializeObject<PPMetadata>(BinaryHelpers.A(reader));
            if (metadata == null)
            {
                throw new InvalidDataException();
            }
            return metadata;
        }
    }
}
