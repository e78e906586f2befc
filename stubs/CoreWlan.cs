// Stand-in for macOS CoreWlan (the host, not available here): the called members only.
// The wireless interfaces are this machine's (Linux /proc/net/wireless): signal level and noise in dBm;
// the network name comes from `iwgetid` when that tool is there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Foundation;

namespace CoreWlan
{
    public class CWInterface : NSObject
    {
        public string Name { get; internal set; }
        public string Ssid { get; internal set; }
        public nint RssiValue { get; internal set; }
        public nint NoiseMeasurement { get; internal set; }
        public bool DeviceAttached { get; internal set; }
        public bool PowerOn => DeviceAttached;
    }

    public class CWWiFiClient : NSObject
    {
        public static CWWiFiClient SharedWiFiClient { get; } = new CWWiFiClient();

        public CWInterface Interface
        {
            get
            {
                var all = Interfaces;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public CWInterface[] Interfaces
        {
            get
            {
                var list = new List<CWInterface>();
                string[] lines;
                try
                {
                    lines = File.ReadAllLines("/proc/net/wireless");
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return list.ToArray();
                }
                // Two header lines, then "iface: status link level noise ..."
                for (var i = 2; i < lines.Length; i++)
                {
                    var colon = lines[i].IndexOf(':');
                    if (colon < 0)
                        continue;
                    var name = lines[i].Substring(0, colon).Trim();
                    var fields = lines[i].Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 4)
                        continue;
                    list.Add(new CWInterface
                    {
                        Name = name,
                        DeviceAttached = true,
                        RssiValue = (nint)Parse(fields[2]),
                        NoiseMeasurement = (nint)Parse(fields[3]),
                        Ssid = NetworkName(name),
                    });
                }
                return list.ToArray();
            }
        }

        private static long Parse(string field) =>
            (long)Math.Round(double.TryParse(field.TrimEnd('.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0);

        private static string NetworkName(string iface)
        {
            try
            {
                var info = new ProcessStartInfo("iwgetid", "-r " + iface) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                using var p = Process.Start(info);
                var name = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return p.ExitCode == 0 && name.Length > 0 ? name : null;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }
    }
}
