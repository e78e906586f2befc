using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>
    /// A host as the web services see it while its trace runs: the engine's host (SharedHost) with
    /// the collector it belongs to, whether it is the final hop, and the values set on it from the
    /// web that are still to be written (Persist).
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RuntimeHost : IHost
    {
        private readonly Dictionary<string, string> _pendingValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RuntimeHost(ICollector collector, IHost sharedHost)
        {
            Collector = collector ?? throw new ArgumentNullException(nameof(collector));
            SharedHost = sharedHost ?? throw new ArgumentNullException(nameof(sharedHost));
        }

        public ICollector Collector { get; }

        /// <summary>The engine's host.</summary>
        public IHost SharedHost { get; }

        /// <summary>True when the host is the trace's target (its final hop).</summary>
        public bool IsFinalHop => Collector.GetTargetHost()?.HostID == SharedHost.HostID;

        /// <summary>The host's ID in its session (as it is stored).</summary>
        public int DbId => SharedHost.HostID;

        public int HostID { get => SharedHost.HostID; set => SharedHost.HostID = value; }
        public IPAddress IPAddress { get => SharedHost.IPAddress; set => SharedHost.IPAddress = value; }
        public string HostName { get => SharedHost.HostName; set => SharedHost.HostName = value; }
        public string AliasName { get => SharedHost.AliasName; set => SharedHost.AliasName = value; }
        public string PreferredName => SharedHost.PreferredName;
        public string FullDisplayName => SharedHost.FullDisplayName;
        public string ToText() => SharedHost.ToText();
        public bool IsEmpty() => SharedHost.IsEmpty();

        /// <summary>Notes a value to write: the alias, or a custom column value.</summary>
        internal void SetPendingValue(string key, string value)
        {
            lock (_pendingValues)
                _pendingValues[key] = value;
        }

        /// <summary>Writes the values set on the host through its collector (which stores them): the alias renames the host, other keys are custom values.</summary>
        public static async Task Persist(RuntimeHost host)
        {
            KeyValuePair<string, string>[] values;
            lock (host._pendingValues)
            {
                values = new KeyValuePair<string, string>[host._pendingValues.Count];
                ((ICollection<KeyValuePair<string, string>>)host._pendingValues).CopyTo(values, 0);
                host._pendingValues.Clear();
            }
            foreach (var pair in values)
            {
                if (string.Equals(pair.Key, nameof(IHost.AliasName), StringComparison.OrdinalIgnoreCase))
                    await host.Collector.RenameHostAsync(host.HostID, pair.Value);
                else
                    await host.Collector.SetCustomValueAsync(host.HostID, pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// Applies a value the web sets on a host: values the trace keeps for the host (its alias and
    /// custom column values) are noted on the runtime host, to be written by RuntimeHost.Persist.
    /// Properties of the engine's host itself (name, address) are left to the caller (null back).
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RuntimeHostPropertyUpdater
    {
        public object UpdateRuntimeHost(IHost host, string key, string value)
        {
            if (!(host is RuntimeHost runtimeHost) || string.IsNullOrEmpty(key))
                return null;
            bool isAlias = string.Equals(key, nameof(IHost.AliasName), StringComparison.OrdinalIgnoreCase);
            bool isHostProperty = typeof(IHost).GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null;
            if (!isAlias && isHostProperty)
                return null;
            runtimeHost.SetPendingValue(isAlias ? nameof(IHost.AliasName) : key, value);
            return runtimeHost;
        }
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class StaticResources
    {
        public static RuntimeHostPropertyUpdater RuntimeHostPropertyUpdater { get; } = new RuntimeHostPropertyUpdater();
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class Host
    {
        /// <summary>The type of a host at run time (its properties are the runtime host's).</summary>
        public const string HOST_RUNTIME_TYPE = "Seldevel.Model.RuntimeHost";
    }
}
