namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// The settings object of one packet generator (created by PacketGenInfo.CreateSettings, edited
    /// through MetaUI.MetaSettings and carried to each probe as PacketInformation.GeneratorSettings).
    /// </summary>
    public interface IPacketGeneratorSettings
    {
    }
}
