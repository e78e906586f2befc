using System;
using System.IO;
using App.Strings;

namespace Seldevel.ImportExport
{
    /// <summary>
    /// The uncompressed start of a trace file: the magic text, the format version, flags and
    /// whether the rest is deflated. Files before 4.10 (which have no metadata block) also carry
    /// the target's address and name here.
    /// </summary>
    public class FileHeader
    {
        public const decimal OldestVersion = 2.31m;
        public const decimal NewestVersion = 4.10m;
        private const decimal MetadataVersion = 4.10m;

        private string magic;
        private decimal version;
        private byte flags;
        private bool compressed;

        public string TargetIP { get; set; }

        public string TargetName { get; set; }

        public void SetMagic(string value) { magic = value; }
        public void SetVersion(decimal value) { version = value; }
        public void SetFlags(byte value) { flags = value; }
        public void SetCompressed(bool value) { compressed = value; }

        public string Magic() { return magic; }
        public byte Flags() { return flags; }

        /// <summary>The format version.</summary>
        public decimal B() { return version; }

        /// <summary>The rest of the file is deflated.</summary>
        public bool b() { return compressed; }

        public bool WasCompressedSerialize() { return compressed; }

        public void Serialize(BinaryWriter writer)
        {
            BinaryHelpers.WriteValue(writer, magic ?? string.Empty);
            BinaryHelpers.WriteValue(writer, version);
            BinaryHelpers.WriteValue(writer, flags);
            BinaryHelpers.WriteValue(writer, compressed);
            if (version < MetadataVersion)
            {
                BinaryHelpers.WriteValue(writer, TargetIP ?? string.Empty);
                BinaryHelpers.WriteValue(writer, TargetName ?? string.Empty);
            }
        }

        /// <summary>Reads a header; refuses what is not a trace file or a version this reader does not know.</summary>
        public static FileHeader A(BinaryReader reader, out string targetIp, out string targetName)
        {
            var header = new FileHeader();
            header.magic = BinaryHelpers.A(reader);
            if (header.magic != StringTable.GetHeaderMagic())
            {
                throw new InvalidDataException();
            }
            header.version = reader.ReadDecimal();
            if (header.version < OldestVersion || header.version > NewestVersion)
            {
                throw new InvalidDataException();
            }
            header.flags = reader.ReadByte();
            header.compressed = reader.ReadBoolean();
            if (header.version < MetadataVersion)
            {
                header.TargetIP = BinaryHelpers.A(reader);
                header.TargetName = BinaryHelpers.A(reader);
            }
            targetIp = header.TargetIP;
            targetName = header.TargetName;
            return header;
        }
    }
}
