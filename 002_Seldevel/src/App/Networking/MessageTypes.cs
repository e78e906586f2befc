using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Events;
using Seldevel.PacketGenerator;
using Utils;

namespace App.Networking
{
    /// <summary>
    /// The trace scheduler and probe dispatcher. Trace reports run their trace when due; probes go to
    /// the packet generator their ping type names (created once from <see cref="Generators"/>); each
    /// reply goes back to the handler registered for the probe's collector. Unsubscribe stops a
    /// collector's scheduled traces (pause); Unregister drops its reply handler (close).
    /// </summary>
    public class MessageTypes : IDisposable
    {
        /// <summary>The packet generators the program offers (the server controller registers them).</summary>
        public static List<PacketGenInfo> Generators { get; } = new List<PacketGenInfo>();

        /// <summary>Replaces the registered packet generators.</summary>
        public static void SetGenerators(IEnumerable<PacketGenInfo> generators)
        {
            lock (Generators)
            {
                Generators.Clear();
                Generators.AddRange(generators.Where(g => g != null));
            }
        }

        private readonly ConcurrentDictionary<string, PacketHandler> handlers = new ConcurrentDictionary<string, PacketHandler>();
        private readonly ConcurrentDictionary<string, int> schedules = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<(string, DateTime), ushort> truncated = new ConcurrentDictionary<(string, DateTime), ushort>();
        private readonly ConcurrentDictionary<string, IPacketGenerator> generators = new ConcurrentDictionary<string, IPacketGenerator>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource closing = new CancellationTokenSource();

        /// <summary>A trace failed to start or a reply handler threw.</summary>
        public event Action<Exception> ErrorRaised;

        /// <summary>Routes the replies of a collector's probes to its handler.</summary>
        public void Register(string collectorId, PacketHandler handler)
        {
            handlers[collectorId] = handler;
        }

        public void Unregister(string collectorId)
        {
            if (collectorId == null)
                return;
            handlers.TryRemove(collectorId, out _);
            foreach (var key in truncated.Keys.Where(k => k.Item1 == collectorId).ToList())
                truncated.TryRemove(key, out _);
        }

        /// <summary>Cancels the collector's scheduled traces.</summary>
        public void Unsubscribe(string collectorId)
        {
            if (collectorId != null)
                schedules.AddOrUpdate(collectorId, 1, (_, generation) => generation + 1);
        }

        /// <summary>Sends probes through the generator of their ping type.</summary>
        public void A(PacketInformation[] packets)
        {
            if (packets == null || packets.Length == 0)
                return;
            foreach (var group in packets.Where(p => p != null).GroupBy(p => p.PingTypeID ?? string.Empty))
            {
                var generator = GetGenerator(group.Key);
                if (generator == null)
                {
                    foreach (var packet in group)
                    {
                        packet.IsIgnore = true;
                        Deliver(packet);
                    }
                    continue;
                }
                generator.EnsureStarted();
                generator.SendPackets(group.ToArray());
            }
        }

        /// <summary>Runs the report's trace when it is due, unless its collector was paused since.</summary>
        public void A(TraceReport report)
        {
            if (report?.Handler == null || closing.IsCancellationRequested)
                return;
            int generation = schedules.GetOrAdd(report.CollectorID ?? string.Empty, 0);
            Task.Run(async () =>
            {
                try
                {
                    var wait = TimeSpan.FromTicks(report.A() - Clock2.A());
                    if (wait > TimeSpan.Zero)
                        await Task.Delay(wait, closing.Token).ConfigureAwait(false);
                    if (closing.IsCancellationRequested ||
                        schedules.GetOrAdd(report.CollectorID ?? string.Empty, 0) != generation)
                        return;
                    await report.Handler(HopDelay(report), report.IncludeCurrent, Clock.UtcNow).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ErrorRaised?.Invoke(ex);
                }
            });
        }

        /// <summary>
        /// The route of a trace ends at hop <paramref name="capacity"/>: replies to its probes beyond
        /// that hop are dropped.
        /// </summary>
        public void A(string collectorId, DateTime traceTime, ushort capacity)
        {
            truncated[(collectorId, traceTime)] = capacity;
            // Forget traces long past.
            var old = Clock.UtcNow - TimeSpan.FromMinutes(10);
            foreach (var key in truncated.Keys.Where(k => k.Item2 < old).ToList())
                truncated.TryRemove(key, out _);
        }

        /// <summary>Spacing of a trace's probes when its settings give none: spread over half the interval, at most 25 ms.</summary>
        private static TimeSpan HopDelay(TraceReport report)
        {
            int hops = Math.Max(1, report.Hops) + 1;
            double ms = report.Interval.TotalMilliseconds / (2.0 * hops);
            return TimeSpan.FromMilliseconds(Math.Max(0, Math.Min(25, ms)));
        }

        /// <summary>The generator of a ping type: the registered one with that ID, else the first ICMP one.</summary>
        public IPacketGenerator GetGenerator(string pingTypeId)
        {
            PacketGenInfo info;
            lock (Generators)
            {
                info = Generators.FirstOrDefault(g => string.Equals(g.ID, pingTypeId, StringComparison.OrdinalIgnoreCase))
                       ?? Generators.FirstOrDefault(g => g.GenericPacketType == GenericPacketType.ICMP)
                       ?? Generators.FirstOrDefault();
            }
            if (info?.CreateGenerator == null)
                return null;
            return generators.GetOrAdd(info.ID ?? string.Empty, _ =>
            {
                var generator = info.CreateGenerator(info);
                if (generator is PacketGeneratorBase socketGenerator)
                    socketGenerator.ReplyReceived += Deliver;
                return generator;
            });
        }

        private void Deliver(PacketInformation packet)
        {
            if (packet == null || packet.CollectorID == null)
                return;
            if (truncated.TryGetValue((packet.CollectorID, packet.TraceDateTime), out var capacity) &&
                !packet.IsTargetProbe && packet.Hop > capacity)
                return;
            if (handlers.TryGetValue(packet.CollectorID, out var handler))
            {
                try
                {
                    handler(packet);
                }
                catch (Exception ex)
                {
                    ErrorRaised?.Invoke(ex);
                }
            }
        }

        public void Dispose()
        {
            closing.Cancel();
            foreach (var generator in generators.Values)
            {
                if (generator is PacketGeneratorBase socketGenerator)
                    socketGenerator.ReplyReceived -= Deliver;
                generator.Stop();
            }
            generators.Clear();
            handlers.Clear();
        }
    }
}
