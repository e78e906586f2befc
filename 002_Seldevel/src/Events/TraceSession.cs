/*
 * Runs a traceroute-style probing cycle. StartTraceAsync picks a hop count, registers a RouteTable
 * in the sessions dictionary keyed by the new sample's start time, and hands one PacketInformation
 * per hop to the dispatcher; its finally block then dispatches a TraceReport that wraps
 * StartTraceAsync again. ProcessReplyAsync finds the session by the reply's TraceDateTime, records
 * address and latency per hop, resolves hosts, copies matching hops into other open sessions, and
 * then either probes up to five more hops or finalises the sample. Finished samples go into a
 * known-routes list capped at 100, are raised through resultReady and hopCompleted, and per-hop
 * updates go out through PacketSender. Session work runs inside the profiler's async scope, and
 * knownRoutes is guarded by a lock on the list.
 */
using A;
using App.Networking;
using App.Strings;
using CacheEntries;
using Collector;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using HostEntry = Collector.HostEntry;
using Seldevel.PacketGenerator;
using Seldevel.Model;
using Seldevel.Controller;

namespace Events {
	public class TraceSession {
		/// <summary>
		/// Invoked with the finished sample and the session's Dirty flag once a trace is finalised;
		/// subscription goes through UpdateHandler so concurrent adds and removes do not overwrite
		/// each other.
		/// </summary>
		private CollectorHandler hopCompleted;
		public void AddHopCompleted(CollectorHandler handler) {
			UpdateHandler(ref hopCompleted, current => (CollectorHandler)Delegate.Combine(current, handler));
		}
		public void RemoveHopCompleted(CollectorHandler handler) {
			UpdateHandler(ref hopCompleted, current => (CollectorHandler)Delegate.Remove(current, handler));
		}

		private Action<Exception> errorRaised;
		public void AddErrorRaised(Action<Exception> handler) {
			UpdateHandler(ref errorRaised, current => (Action<Exception>)Delegate.Combine(current, handler));
		}
		public void RemoveErrorRaised(Action<Exception> handler) {
			UpdateHandler(ref errorRaised, current => (Action<Exception>)Delegate.Remove(current, handler));
		}

		private ResultHandler<Sample> resultReady;
		public void AddResultReady(ResultHandler<Sample> handler) {
			UpdateHandler(ref resultReady, current => (ResultHandler<Sample>)Delegate.Combine(current, handler));
		}
		public void RemoveResultReady(ResultHandler<Sample> handler) {
			UpdateHandler(ref resultReady, current => (ResultHandler<Sample>)Delegate.Remove(current, handler));
		}

		/// <summary>
		/// Compare-and-swap loop: builds the new delegate from a snapshot of the field and installs
		/// it only if the field still holds that snapshot; if another thread changed it meanwhile,
		/// the loop retries with the value that thread installed. Removing the last handler leaves
		/// the field null.
		/// </summary>
		private static void UpdateHandler<T>(ref T field, Func<T, T> update) where T : class {
			T current = field;
			T previous;
			do {
				previous = current;
				current = Interlocked.CompareExchange(ref field, update(previous), previous);
			} while (!ReferenceEquals(current, previous));
		}

		/// <summary>
		/// Both are public fields read at call time: StatsCallback fires once per StartTraceAsync
		/// after the sample exists, and PacketSender receives each per-hop TraceEventArgs; a null
		/// value skips the call.
		/// </summary>
		public NextTraceStartedHandler StatsCallback;
		public TraceHopHandler PacketSender;
		/// <summary>
		/// Open traces keyed by sample.Time, the same value each packet carries as TraceDateTime;
		/// an entry leaves when its trace is finalised or an ignored probe arrives, and TryAdd
		/// keeps the first table if two traces share a start time.
		/// </summary>
		private readonly ConcurrentDictionary<DateTime, RouteTable> sessions = new ConcurrentDictionary<DateTime, RouteTable>();
		private readonly Func<CollectorSettings> settingsProvider;
		private readonly Profiler profiler;
		private readonly Hosts hostRegistry;
		private readonly MessageTypes dispatcher;
		private readonly string collectorId;
		private readonly List<RouteEntry> knownRoutes;
		private readonly Func<CollectorStatus> statusProvider;
		private readonly Func<TimeSpan> intervalProvider;
		private readonly Func<bool> tracerouteDisabled;
		private readonly DnsResolver dnsResolver;
		private readonly Func<long> traceNumberProvider;
		/// <summary>
		/// The host-id list last attached by SendHostUpdateAsync and the sample time it belonged
		/// to, so the list is only resent when it changes for a newer sample.
		/// </summary>
		private int[] lastHostIds;
		/// <summary>
		/// Time of the sample at which the stable-route check last forced an extension; the next
		/// check waits at least three sample durations after it.
		/// </summary>
		private DateTime lastStableCheck = Clock.UtcNow;
		private DateTime lastHostIdsTime;
		private bool stopped;
		private long traceCounter;
		/// <summary>
		/// Only ever set to true here, when traceroute data is disabled; after that, later traces
		/// skip the history lookup and probe MaxHops + 1 hops.
		/// </summary>
		private bool singleHopMode;
		/// <summary>
		/// Makes the first Sample this instance creates carry a true first flag regardless of the
		/// caller's argument.
		/// </summary>
		private bool firstSample = true;

		public TraceSession(Profiler profiler, Hosts hosts, List<RouteEntry> knownRoutes, MessageTypes dispatcher, string collectorId, DnsResolver dnsResolver, Func<TimeSpan> intervalProvider, Func<CollectorStatus> statusProvider, Func<CollectorSettings> settingsProvider, Func<bool> tracerouteDisabled, CancellationToken cancellationToken, Func<long> traceNumberProvider = null) {
			this.dnsResolver = dnsResolver;
			this.statusProvider = statusProvider;
			this.intervalProvider = intervalProvider;
			this.knownRoutes = knownRoutes;
			this.profiler = profiler;
			this.dispatcher = dispatcher;
			this.collectorId = collectorId;
			this.settingsProvider = settingsProvider;
			this.hostRegistry = hosts;
			this.tracerouteDisabled = tracerouteDisabled;
			// Without a supplied provider, numbering falls back to GetTraceNumber, giving 1, 2, 3
			// and so on, so the field is non-null after construction.
			this.traceNumberProvider = traceNumberProvider ?? GetTraceNumber;
		}

		private long GetTraceNumber() { return ++traceCounter; }

		/// <summary>
		/// Only suppresses the follow-up TraceReport at the end of StartTraceAsync; replies for
		/// open traces are still processed.
		/// </summary>
		public void Stop() {
			this.stopped = true;
		}

		/// <summary>
		/// Rejects start times that are not UTC before any state changes, so firstSample is only
		/// cleared by a successful creation.
		/// </summary>
		private Sample CreateSample(RouteEntry route, DateTime startedAt, TimeSpan interval, bool includeCurrent = false) {
			if (startedAt.Kind != DateTimeKind.Utc) throw new Exception(string.Format(StringTable.Gs(), startedAt.Kind));
			var sample = new Sample(this.firstSample || includeCurrent, startedAt, interval, route);
			this.firstSample = false;
			return sample;
		}

		private bool SingleHopMode {
			get { return this.singleHopMode; }
			set { this.singleHopMode = value; }
		}

		public async Task StartTraceAsync(TimeSpan hopDelay, bool includeCurrent, DateTime startedAt) {
			int hops = 0;
			try {
				CollectorSettings s = this.settingsProvider();
				bool isStale = false;
				// A start more than 10 seconds in the past marks the trace stale; for example, a
				// start 12 seconds ago makes the sample behave as if includeCurrent were passed.
				TimeSpan targetLatency = Clock.UtcNow - startedAt;
				if (targetLatency > TimeSpan.FromSeconds(10)) isStale = true;
				RouteEntry targetHosts = null;
				var route_starting_time = Clock.UtcNow;
				bool fullDepth = false;
				long trace_number = 0;
				if (this.traceNumberProvider != null) trace_number = this.traceNumberProvider();
				PacketInformation[] packets;
				Sample sample;
				using (await this.profiler.EnterAsync(StringTable.kQ())) {
					RouteEntry lastRoute = null;
					// Hop count, in order of preference: the Capacity of any sized open session
					// plus one, then the last hop of the newest history sample that passes the
					// reference check plus one, then MaxHops + 1. For example, an open session
					// with Capacity 7 yields 8 packets, hops 0 to 7.
					foreach (var kvp in sessions) {
						if (kvp.Value.IsSized) {
							hops = kvp.Value.Capacity + 1;
							break;
						}
					}
					bool no_traceroute_data = tracerouteDisabled();
					if (hops == 0) {
						if (!SingleHopMode) {
							for (int i = profiler.Timestamps.Count - 1; i >= 0; i--) {
								if (hops == 0 && profiler.Timestamps.c()[i].Reference.c()) {
									lastRoute = profiler.Timestamps.c()[i].Reference;
									hops = lastRoute.C().LastHopNumber + 1;
									break;
								}
							}
						}
						if (hops == 0) {
							hops = (int)(RouteTable.MaxHops + 1);
						}
					}
					// Ping-only sends a single packet, the target probe; single-hop mode forces
					// MaxHops + 1; otherwise the count is capped at MaxHops + 1. fullDepth is true
					// only when tracing is active and that maximum is used.
					hops = no_traceroute_data ? 1 : SingleHopMode ? RouteTable.MaxHops + 1 : Math.Min(hops, RouteTable.MaxHops + 1);
					fullDepth = !no_traceroute_data && hops == RouteTable.MaxHops + 1;
					// With no reference found by the search above, the newest history sample's
					// reference becomes the starting route.
					if (lastRoute == null && this.profiler.Timestamps.Count > 0) {
						lastRoute = this.profiler.Timestamps.c()[this.profiler.Timestamps.Count - 1].Reference;
					}
					RouteEntry route;
					// The new route is either the bare target host, a route built from the
					// previous one, or empty when there is no history.
					if (no_traceroute_data) {
						route = new RouteEntry(new HostEntry[] { this.hostRegistry.TargetHost });
						SingleHopMode = true;
					} else if (lastRoute != null) {
						targetHosts = lastRoute;
						route = RouteEntry.A(targetHosts);
					} else {
						route = new RouteEntry();
					}
					packets = new PacketInformation[hops];
					sample = this.CreateSample(route, route_starting_time, this.intervalProvider(), includeCurrent || isStale);
					if (this.traceNumberProvider != null) {
						sample.A(trace_number);
					}
				}
				var etl = this.StatsCallback;
				if (etl != null) {
					var tl = new TraceStartedEventArgs();
					tl.Timestamp(sample.Time);
					tl.Offset(sample.Duration);
					tl.TraceId(sample.Id);
					etl(tl);
				}
				// The table is registered before any packet is dispatched so that replies can find
				// it by sample.Time.
				this.sessions.TryAdd(sample.Time, new RouteTable(sample, targetHosts, (ushort)packets.Length, fullDepth));

				// A non-zero InterHopDelay from settings overrides the delay passed by the caller.
				TimeSpan delay = s.InterHopDelay == TimeSpan.Zero ? hopDelay : s.InterHopDelay;
				// Packet i probes hop i; packets[0] is then turned into the target probe, which is
				// why hop slot 0 of a RouteTable holds the target's reply.
				for (ushort i = 0; i < packets.Length; i++) {
					var packet = new PacketInformation(collectorId, sample.Time, hostRegistry.TargetHost.IPAddress, s.PingTypeID, i, s.PacketSize, s.Timeout, delay, s.TosDSCPHeaderByte, s.GetCargoValue(), s.AllowPacketFragmentation, s.NetworkInterface) { GeneratorSettings = s.PacketGenSettings };
					if (this.traceNumberProvider != null) packet.TraceNumber = trace_number;
					packets[i] = packet;
				}
				packets[0].MakeTargetProbe();
				dispatcher.A(packets);
			} catch (Exception ex) {
				errorRaised(ex);
			} finally {
				// The next report is sent even after an exception unless the collector is paused
				// or stopped; hops holds whatever count was reached, 0 if the failure came before
				// it was computed.
				if (statusProvider() != CollectorStatus.Paused && !stopped) {
					var rb = CreateReport(false);
					rb.A(hops);
					rb.A(rb.A() + intervalProvider().Ticks); // additional timeout incase some hop was missed
					dispatcher.A(rb);
				}
			}
		}

		/// <summary>
		/// The last value set is the current time plus three intervals; for example, a 30-second
		/// interval puts it 90 seconds ahead.
		/// </summary>
		public TraceReport CreateReport(bool includeCurrent) {
			var report = new TraceReport();
			report.A(includeCurrent);
			report.A(new ScheduledHandler(StartTraceAsync));
			report.A(collectorId);
			report.A(intervalProvider());
			report.A(RouteTable.MaxHops);
			report.A(Clock2.A());
			report.A(Clock.UtcNow + TimeSpan.FromMilliseconds(intervalProvider().TotalMilliseconds * 3));
			return report;
		}

		/// <summary>
		/// Walks hops 1 to limit - 1 that have a reply whose weight passes FloatComparer.B and
		/// whose RouteSource entry is missing or passes FloatComparer.c; each gets an empty
		/// placeholder host if none is present, its weight copied, and a queued HopUpdate. The list
		/// is created lazily, so null means nothing to send.
		/// </summary>
		private void CollectMissedHops(RouteTable table, ushort limit, ref List<HopUpdate> updates) {
			for (ushort i = 1; i < limit && i < table.Hops.Length; i++) {
				if (table.Hops[i] != null && FloatComparer.B(table.Hops[i].Weight) && (!table.RouteSource.ContainsKey(i) || FloatComparer.c(table.RouteSource[i]))) {
					if (!table.Destination.C().HasHostAtHop(i)) {
						table.Destination.C().Set(i, this.hostRegistry.EmptyHost, false);
						table.SyncRoutes();
					}
					table.RouteSource[i] = table.Hops[i].Weight;
					if (updates == null) updates = new List<HopUpdate>();
					updates.Add(new HopUpdate() { Hop = i, Session = table });
				}
			}
		}

		/// <summary>
		/// Lets updates found inside the profiler scope be sent after the scope is released.
		/// </summary>
		private class HopUpdate {
			public ushort Hop;
			public RouteTable Session;
		}

		public async Task ProcessReplyAsync(PacketInformation packet) {
			try {
				var pingOnly = tracerouteDisabled();
				List<HopUpdate> updates = null;
				ushort id = packet.Hop;
				bool sendUpdate = true;
				Sample finished = null;
				RouteTable session = null;
				using (await this.profiler.EnterAsync(StringTable.kq())) {
					// A reply for an unknown or already finalised trace is dropped.
					if (!sessions.TryGetValue(packet.TraceDateTime, out session)) return;
					bool probeIsIgnored = packet.IsIgnore;
					// An ignored probe discards the whole session, not just this hop.
					if (probeIsIgnored) {
						sessions.TryRemove(session.Topology.Time, out session);
						return;
					}
					// The first reply for a trace adds its sample to profiler.Timestamps, so
					// history contains samples still in progress.
					if (!session.Enabled) {
						profiler.Timestamps.A(session.Topology);
						session.Enabled = true;
					}
					// Frozen is sticky: once any reply is not participating it stays set, and it
					// later blocks any extension.
					session.Frozen = session.Frozen | packet.IsNotParticipating;
					// Target-probe replies go to slot 0; a reply for a hop beyond the array is
					// dropped without further processing.
					if (packet.IsTargetProbe) {
						session.Hops[0] = new RouteTable.Hop() { Address = packet.ReplyAddress, Weight = packet.Latency };
					} else if (session.Hops.Length > packet.Hop) {
						session.Hops[packet.Hop] = new RouteTable.Hop() { Address = packet.ReplyAddress, Weight = packet.Latency };
					} else {
						return;
					}

					if (packet.IsTargetProbe) {
						// The metric is the latency only when the target itself answered;
						// otherwise it is FloatComparer.Lo. An unsized session has no target hop
						// yet, so its update is withheld.
						session.Metric = packet.IsTargetIP ? packet.Latency : FloatComparer.Lo;
						if (session.IsSized) {
							session.RouteSource[session.Capacity] = session.Metric;
							id = session.Capacity;
						} else {
							sendUpdate = false;
						}
					}

					else if (packet.IsTimeoutOrNotParticipating) {
						// Timeouts at or below the last reachable hop get an empty placeholder
						// host and their latency; later ones send no update.
						if (packet.Hop <= session.LastReachableHop) {
							if (!session.Destination.C().HasHostAtHop(packet.Hop)) {
								session.Destination.C().Set(packet.Hop, this.hostRegistry.EmptyHost, false);
								session.SyncRoutes();
							}
							session.RouteSource[packet.Hop] = packet.Latency;
						} else {
							sendUpdate = false;
						}
					}

					else {
						// A reply at the last reachable hop triggers a backfill of earlier hops
						// that replied without being recorded.
						if (packet.Hop == session.LastReachableHop) {
							CollectMissedHops(session, session.LastReachableHop, ref updates);
						}

						// The target answering at a hop is ignored if it already answered at a
						// lower hop or the hop is beyond Capacity. Otherwise Capacity shrinks to
						// this hop; for example, Capacity 30 with the target at hop 12 shortens
						// the route to 12 hops and, if Closed, truncates the table.
						if (packet.IsTargetIP) {
							for (int i = 1; i < session.Hops.Length; i++) {
								if (session.Hops[i] != null && session.Hops[i].Address.Equals(packet.TargetAddress) && i < packet.Hop) {
									sendUpdate = false;
									break;
								}
							}
							if (!sendUpdate || packet.Hop > session.Capacity) {
								sendUpdate = false;
							} else {
								session.Capacity = packet.Hop;
								session.Topology.b(true);
								session.Destination.C()[packet.Hop] = this.hostRegistry.TargetHost;
								session.Destination.C().ReplaceHostsNotAtHopWithEmpty(hostRegistry.TargetHost, packet.Hop, this.hostRegistry.EmptyHost);

								session.Destination.C().ShortenToHop(packet.Hop);
								if (session.Closed) {
									TruncateRoute(session);
								}
								session.SyncRoutes();
								if (!session.HasMetric) {
									sendUpdate = false;
								} else {
									session.RouteSource[packet.Hop] = session.Metric;
								}
							}
						}
						else if (session.Destination.C().HasHostAtHop(packet.Hop) && session.Destination.C()[packet.Hop].A(packet.ReplyAddress)) {
							session.RouteSource[packet.Hop] = packet.Latency;
						}
						else {
							// A trial copy with this address as a placeholder host is matched
							// against known routes; a match with tracing active is adopted as the
							// route, and if it already has this address at the hop only latency is
							// stored, otherwise the host is resolved through the registry.
							var candidate = session.Destination.C().Copy();
							candidate.IsRouteComplete = () => false;
							candidate[packet.Hop] = new HostEntry(string.Empty, packet.ReplyAddress, (string)null) { HostID = 1 };
							var knownRoute = this.FindBestKnownRoute(candidate);
							if (knownRoute != null && !pingOnly) {
								session.Topology.A(RouteEntry.A(knownRoute));
								session.SyncRoutes();
							}
							if (knownRoute != null && session.Destination.C().TryGetHost(packet.Hop, out var existing) && existing.A(packet.ReplyAddress)) {
								session.RouteSource[packet.Hop] = packet.Latency;
							} else {
								var candidates = session.FindRoutesTo(packet.ReplyAddress);
								var host = await this.hostRegistry.GetOrAddHostAsync(this.dnsResolver, string.Empty, packet.ReplyAddress, string.Empty, candidates);
								session.Destination.C()[packet.Hop] = host;
								session.Destination.C().ReplaceHostsNotAtHopWithEmpty(host, packet.Hop, this.hostRegistry.EmptyHost);
								session.RouteSource[packet.Hop] = packet.Latency;
								session.SyncRoutes();
							}
						}
					}
					// Runs for every reply that reached this point, including timeouts and target
					// replies, before the completion check.
					await UpdateSessionsAsync(session, packet);
					if (session.IsComplete) {
						// Extension starts only for unsized, not full sessions whose route does
						// not already end at the target; the checks below can only turn it on, and
						// Frozen later overrides them all.
						bool extend = !session.IsSized && !session.IsFull && !ReferenceEquals(session.Destination.C().LastHost, hostRegistry.TargetHost);
						if (!extend && !FloatComparer.B(session.Metric) && !session.IsSized) {
							// does host list same as last route response time frame
							bool routeChanged = session.Origin?.C().HasSameHosts(session.Destination.C()) != true;
							if (routeChanged) {
								if (FindBestKnownRoute(session.Destination.C()) != null) {
									routeChanged = false;
								}
							}
							// if route changes or is not stable, continue
							if (routeChanged && !session.IsFull) {
								extend = true;
							}
							// is this the first probe in a while?
							else {
								// The stable check runs at most once per three sample durations;
								// for example, with 60-second samples at least 180 seconds must
								// pass, then 4 earlier samples must all share this path and none
								// be hidden.
								var sinceLastCheck = session.Topology.Time - lastStableCheck;
								if (sinceLastCheck.TotalSeconds >= session.Topology.Duration.TotalSeconds * 3) {
									// are there at least 4 prior tests from this time frame, and are they all the same path in a stable route?
									const int requiredSamples = 4;
									var recent = this.GetRecentSamples(session.Topology.Time, requiredSamples);
									if (recent.Count >= requiredSamples) {
										if (recent.All(previous => previous.Reference.C().HasSameHosts(session.Destination.C()) && !previous.IsHidden) && !session.IsFull) {
											lastStableCheck = session.Topology.Time;
											extend = true;
										}
									}
								}
							}
							if (!extend) {
								// Last resort: compare with the history sample whose Id is one
								// less than this trace's number, and extend if its responsive
								// hosts differ.
								Sample previousTrace = null;
								for (int i = this.profiler.Timestamps.Count - 1; i >= 0; i--) {
									if (this.profiler.Timestamps.c()[i].Id == packet.TraceNumber - 1) {
										previousTrace = this.profiler.Timestamps.c()[i];
										break;
									}
								}
								if (previousTrace != null) {
									extend = !previousTrace.Reference.C().HasSameResponsiveHosts(session.Destination.C());
								}
							}
						}

						if (session.Frozen) {
							extend = false;
						}

						// Drops a trailing target host and probes up to five hops past the current
						// length; for example, with MaxHops 30 and 28 hops, min(5, 3) gives
						// packets for hops 28 to 30. The session stays open for their replies.
						if (extend && session.Hops.Length < RouteTable.MaxHops && !pingOnly) {
							if (ReferenceEquals(session.Destination.C().LastHost, hostRegistry.TargetHost)) {
								session.Destination.C().Remove(session.Destination.C().LastHopNumber);
							}
							int extraHops = Math.Min(5, RouteTable.MaxHops - session.Hops.Length + 1);
							var packets = new PacketInformation[extraHops];
							CollectorSettings s = settingsProvider();
							for (ushort i = 0; i < extraHops; i++) {
								packets[i] = new PacketInformation(collectorId, packet.TraceDateTime, this.hostRegistry.TargetHost.IPAddress, s.PingTypeID, (ushort)(session.Hops.Length + i), s.PacketSize, s.Timeout, s.InterHopDelay, s.TosDSCPHeaderByte, s.GetCargoValue(), s.AllowPacketFragmentation, s.NetworkInterface) { GeneratorSettings = s.PacketGenSettings };
								if (this.traceNumberProvider != null) packets[i].TraceNumber = session.Topology.Id;
							}
							session.Extend(extraHops);
							dispatcher.A(packets);
						} else {
							// An unsized session places the target after the last host, or at it
							// if the target is already last, and that hop becomes Capacity and the
							// update id.
							if (!session.IsSized) {
								session.Topology.b(false);
								var targetHop = ReferenceEquals(session.Destination.C().LastHost, hostRegistry.TargetHost) ? session.Destination.C().LastHopNumber : (ushort)(session.Destination.C().LastHopNumber + 1);
								if (!session.Destination.C().HasHostAtHop(targetHop)) {
									session.Destination.C().Set(targetHop, hostRegistry.TargetHost, false);
									session.SyncRoutes();
								}
								session.RouteSource[targetHop] = session.Metric;
								session.Capacity = targetHop;
								id = targetHop;
								sendUpdate = true;
							}
							session.Destination.C().FixDuplicateOrdering();
							this.CollectMissedHops(session, session.Capacity, ref updates);
							var bestRoute = this.FindBestKnownRoute(session.Destination.C());
							if (bestRoute != null && !pingOnly) {
								session.Topology.A(RouteEntry.A(bestRoute));
								session.SyncRoutes();
							}
							// The accepted flag from this call feeds Dirty, which is later passed
							// to hopCompleted.
							var storedRoute = this.profiler.Options.A(session.Destination, out bool accepted);
							session.Dirty = !accepted;
							session.Topology.A(storedRoute);
							session.Topology.a(true);
							session.Topology.A(packet.TraceNumber);
							// Removal happens inside the scope, while the finished sample is
							// handled after it.
							sessions.TryRemove(packet.TraceDateTime, out _);
							finished = session.Topology;
						}
					}
				} // using
				// Sends happen after the profiler scope ends, so awaiting PacketSender does not
				// hold it.
				if (updates != null) {
					foreach (var update in updates) {
						await SendHostUpdateAsync(update.Session.Topology, update.Hop);
					}
				}

				// Order: remember the route, raise resultReady, then hopCompleted, and finally
				// send this reply's own hop update.
				if (finished != null) {
					RememberRoute(finished.Reference);
					if (this.resultReady != null) {
						await this.resultReady(this, finished);
					}
					if (this.hopCompleted != null) {
						await this.hopCompleted(finished, session.Dirty);
					}
				}
				if (sendUpdate) {
					await SendHostUpdateAsync(session.Topology, id);
				}
			} catch (Exception ex) {
				errorRaised(ex);
			}
		}

		/// <summary>
		/// Copies an intermediate-hop reply into other open sessions that have no reply at that
		/// hop. A timeout only adds an empty placeholder, and only when that session reaches past
		/// the hop; a real address is copied only if no hop of the other route conflicts with this
		/// session's route.
		/// </summary>
		private async Task UpdateSessionsAsync(RouteTable session, PacketInformation packet) {
			if (!packet.IsTargetIP && !packet.IsTargetProbe) {
				foreach (var other in sessions.Values) {
					if (other != session && other.Hops.Length > packet.Hop && other.Hops[packet.Hop] == null) {
						if (packet.IsTimeoutOrNotParticipating && !other.Destination.C().HasHostAtHop(packet.Hop)) {
							if (other.LastReachableHop > packet.Hop) {
								other.Destination.C()[packet.Hop] = this.hostRegistry.EmptyHost;
								other.SyncRoutes();
							}
							continue;
						}
						bool matches = true;
						foreach (var k in other.Destination.C()) {
							if (k.Key == packet.Hop && packet.IsTimeoutOrNotParticipating) {
								matches = false;
								break;
							} else if (
								session.Destination.C().TryGetHost(k.Key, out HostEntry ownHost)
								&& ReferenceEquals(ownHost, k.Value) == false
								&& AddressClassifier.a(ownHost.IPAddress)
								&& AddressClassifier.a(k.Value.IPAddress)
							) {
								matches = false;
								break;
							}
						}
						if (matches) {
							if (other.Destination.C().HasHostAtHop(packet.Hop) && other.Destination.C()[packet.Hop].A(packet.ReplyAddress)) {
								continue;
							}
							var candidates = other.FindRoutesTo(packet.ReplyAddress);
							var host = await this.hostRegistry.GetOrAddHostAsync(this.dnsResolver, string.Empty, packet.ReplyAddress, string.Empty, candidates);
							other.SyncRoutes();
							other.Destination.C()[packet.Hop] = host;
							other.Destination.C().ReplaceHostsNotAtHopWithEmpty(host, packet.Hop, this.hostRegistry.EmptyHost);
							other.SyncRoutes();
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects open sessions older than the cutoff, newest first, then fills up from history
		/// walking newest to oldest, adding only samples older than the last one collected; for
		/// example, with count 4 and two qualifying open sessions, at most two come from history.
		/// </summary>
		private List<Sample> GetRecentSamples(DateTime cutoff, int count) {
			var result = sessions.Where(entry => entry.Value.Topology.Time < cutoff).OrderByDescending(entry => entry.Value.Topology.Time).Take(count).Select(entry => entry.Value.Topology).ToList();
			for (int i = this.profiler.Timestamps.c().Count - 1; i >= 0; i--) {
				if (result.Count >= count) break;
				var probe_message = this.profiler.Timestamps.c()[i];
				if (probe_message.Time < cutoff) {
					var previous_probe_message = result.LastOrDefault();
					if (previous_probe_message == null || probe_message.Time < previous_probe_message.Time) {
						result.Add(probe_message);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// True when there is no previous list, the lengths differ, or any position holds a
		/// different id.
		/// </summary>
		private bool HostIdsChanged(IReadOnlyList<int> hostIds) {
			if (lastHostIds == null || lastHostIds.Length != hostIds.Count) return true;
			return lastHostIds.Where((hostId, index) => hostId != hostIds[index]).Any();
		}

		/// <summary>
		/// The dispatcher is told the collector id, sample time and capacity before the table is
		/// resized.
		/// </summary>
		private void TruncateRoute(RouteTable table) {
			var capacity = table.Capacity;
			dispatcher.A(this.collectorId, table.Topology.Time, capacity);
			table.Resize(capacity);
		}

		private async Task SendHostUpdateAsync(Sample sample, ushort hop) {
			// Nothing is sent without a PacketSender or a host at the hop; the host-id list is
			// attached only for a newer sample and only when it changed.
			if (this.PacketSender != null && sample.Reference.C().HasHostAtHop(hop)) {
				var host = sample.Reference.C()[hop];
				var update = new TraceEventArgs(this.collectorId, host.HostID, sample.Time);
				update.SetThreadId((int)hop);
				update.SetDuration(sample.Duration);
				update.SetIsError(sample.IsReady);
				update.SetRatio(sample.Values[hop]);
				update.SetBytes(sample.Id);
				var hostIds = sample.Reference.C().GetHostIDs();
				if (sample.Time > this.lastHostIdsTime) {
					if (this.HostIdsChanged(hostIds)) {
						update.SetSamples(hostIds);
						lastHostIds = update.GetSamples();
						lastHostIdsTime = sample.Time;
					}
				}
				await this.PacketSender(update);
			}
		}

		/// <summary>
		/// The route's own responsive-host count is the starting bar, so only a known route with
		/// strictly more responsive hosts is returned; ties keep the earlier one and no match
		/// returns null.
		/// </summary>
		private RouteEntry FindBestKnownRoute(RouteHosts route) {
			lock (this.knownRoutes) {
				RouteEntry best = null;
				int bestResponsive = route.ResponsiveHosts;
				foreach (var known in this.knownRoutes) {
					if (known.C().TargetHostPositioningDiffersWith(route) == false && known.C().Matches(route)) {
						var responsive = known.C().ResponsiveHosts;
						if (responsive > bestResponsive) {
							best = known;
							bestResponsive = responsive;
						}
					}
				}
				return best;
			}
		}

		/// <summary>
		/// Keeps a most-recently-used list by reference: a route already last is left alone, one
		/// found elsewhere is moved to the end, and the oldest entries are dropped beyond 100.
		/// </summary>
		public void RememberRoute(RouteEntry route) {
			lock (this.knownRoutes) {
				if (this.knownRoutes.Count > 0 && object.ReferenceEquals(this.knownRoutes[this.knownRoutes.Count - 1], route)) return;
				for (int i = this.knownRoutes.Count - 2; i >= 0; i--) {
					if (object.ReferenceEquals(this.knownRoutes[i], route)) {
						this.knownRoutes.RemoveAt(i);
						break;
					}
				}
				this.knownRoutes.Add(route);
				while (this.knownRoutes.Count > 100) this.knownRoutes.RemoveAt(0);
			}
		}
	}
}
