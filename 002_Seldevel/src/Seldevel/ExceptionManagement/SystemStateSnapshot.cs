using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// The state of the machine and the process when a report is made: named values (shown as
    /// "name: value" lines) and the names of the running processes.
    /// </summary>
    public class SystemStateSnapshot
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public List<string> RunningProcesses { get; set; } = new List<string>();

        public SystemStateSnapshot Add(string name, object value)
        {
            Values[name] = Convert.ToString(value);
            return this;
        }

        public List<string> ToStrCollection() => Values.Select(v => v.Key + ": " + v.Value).ToList();

        /// <summary>The snapshot of this machine and process now.</summary>
        public static SystemStateSnapshot Take()
        {
            var state = new SystemStateSnapshot();
            var process = Process.GetCurrentProcess();
            state.Add(nameof(Environment.OSVersion), Environment.OSVersion)
                .Add(nameof(Environment.Version), Environment.Version)
                .Add(nameof(Environment.Is64BitProcess), Environment.Is64BitProcess)
                .Add(nameof(Environment.ProcessorCount), Environment.ProcessorCount)
                .Add(nameof(Environment.MachineName), Environment.MachineName)
                .Add(nameof(Process.WorkingSet64), process.WorkingSet64)
                .Add(nameof(Process.StartTime), process.StartTime.ToUniversalTime().ToString("o"))
                .Add(nameof(Environment.TickCount64), Environment.TickCount64);
            try
            {
                state.RunningProcesses = Process.GetProcesses().Select(p => p.ProcessName).Distinct().OrderBy(n => n).ToList();
            }
            catch (Exception)
            {
            }
            return state;
        }
    }
}
