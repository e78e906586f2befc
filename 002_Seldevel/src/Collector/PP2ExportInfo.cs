using Caching;

namespace Collector
{
    /// <summary>
    /// What a trace file written by the ping server says of the program that wrote it: the machine
    /// info (also the file's checksum source, left out below the licence that allows it), the
    /// platform, the system and the build. The server controller fills it the way it fills the
    /// alert actions' <c>PP2ExportPlatformInfo</c>.
    /// </summary>
    public class PP2ExportInfo
    {
        private readonly string machineInfo;
        private readonly ChartType platform;
        private readonly string os;
        private readonly string build;

        public PP2ExportInfo()
        {
            machineInfo = string.Empty;
            os = string.Empty;
            build = string.Empty;
        }

        public PP2ExportInfo(Seldevel.Alerts.Actions.SaveImage.PP2ExportPlatformInfoDelegate source)
        {
            source(out machineInfo, out platform, out os, out build);
        }

        public string GetPacketIds() => machineInfo ?? string.Empty;

        public ChartType GetMessageHeader() => platform;

        public PP2ExportInfo GetColumns() => this;

        public string GetCaptions() => os ?? string.Empty;

        public string GetValuesPerSecond() => build ?? string.Empty;
    }
}
