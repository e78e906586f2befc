/*
 * Scans a set of targets in two phases and reports through events. First, every target that needs
 * it is resolved to an address under a throttle. Then each finished host becomes a collector
 * through the trace session, with text, progress and error events. Finally every collector is
 * started in turn. ScanTask completes between the two phases, so it finishes before any collector
 * runs.
 */
using App.Common;
using App.Strings;
using A;
using CacheEntries;
using Events;
using Events2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using HostInfo = Events.HostInfo;
using ErrorHandler = App.Common.ErrorHandler;
namespace Sessions
{
	public partial class HostScanner : IEventHub
	{
		/// <summary>
		/// Enumerates targets on every call; it serves as the progress denominator.
		/// </summary>
		public int TargetCount => targets.Count();

    	private readonly System.TimeSpan timeout;

        /// <summary>
        /// Addresses or host names to scan
        /// </summary>
        private readonly IEnumerable<string> targets;
        /// <summary>
        /// Only the wait loop checks this, between finished tasks; the resolution tasks are not
        /// given the token.
        /// </summary>
        public CancellationTokenSource Cancellation { get; private set; } = new CancellationTokenSource();
        private DnsResolver resolver;
        /// <summary>
        /// Holds the last reported message, whatever its text, not just a host name.
        /// </summary>
        public string CurrentHost { get; private set; }
        private readonly string groupName;
        private readonly TraceSession2 session;

        public Task ScanTask { get; private set; }

        /// <summary>
        /// Created with the scanner so ScanTask is valid before StartScan. It is completed with
        /// null once the wait loop ends, whether by cancellation or not, and never faulted.
        /// </summary>
        private TaskCompletionSource<object> completion = new TaskCompletionSource<object>();

		public HostScanner(DnsResolver profile, IEnumerable<string> ipRange, TraceSession2 upnpScanner, System.TimeSpan upnpScanTimeout, string groupName)
        {
            this.resolver = profile;
            this.targets = ipRange;
            this.session = upnpScanner;
            this.timeout = upnpScanTimeout;
            this.groupName = groupName;
            this.ScanTask = this.completion.Task;
        }

        /// <summary>
        /// Progress update
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public event TextReceivedHandler TextReceived;

        public event ErrorHandler ErrorOccurred;

        public event TextChangedHandler Completed;

        private void Report(string log)
        {
            this.CurrentHost = log;

            // fire event
            if (this.TextReceived != null)
            {
                this.TextReceived(log);
            }
        }

        /// <summary>
        /// Call once per instance: a second run would call SetResult on an already completed
        /// source, which throws InvalidOperationException.
        /// </summary>
        public Task StartScan() => this.RunScanAsync(targets);

        /// <summary>
        /// Carries the failing host in its message and keeps the resolver error as the inner
        /// exception.
        /// </summary>
        private class ScanException : IxdaRex.Mac.ScanException
        {
            public ScanException(string message, Exception ex) : base(message, ex)
            { }
        }

        private async Task RunScanAsync(IEnumerable<string> targetList)
        {
            ICollector collector;

            /* create all collector first */
            List<ICollector> collectorList = new List<ICollector>();
            // The throttle is disposed only after the wait loop has drained the queue or broken on
            // cancellation.
            using (var throttle = new ScanThrottle(StringTable.lY(), 40, TimeSpan.Zero))
            {
                List<Task<HostInfo>> ipCheckTaskQueue = new List<Task<HostInfo>>();
                foreach (string i in targetList)
                {
                    var appDevice = HostInfo.A(i, true);

                    //不需要检查直接返回
                    if (!AddressClassifier.A(appDevice.E()))
                    {
	                    ipCheckTaskQueue.Add(Task.FromResult(appDevice));
	                    continue;
                    }

                    // Captures the per-iteration appDevice, so each queued check resolves its own
                    // host.
                    async Task<HostInfo> doCheckAsync()
                    {
                        this.Report(StringTable.pq() + appDevice.b() + StringTable.Fz());
                        try
                        {
                            IPAddress address = await IpResolver.a(this.resolver, appDevice);
                            appDevice.A(address);
                            return appDevice;
                        }
                        catch (Exception ex)
                        {
                            // This exception surfaces when the wait loop awaits the task and is
                            // then passed to ErrorOccurred.
                            throw new ScanException(StringTable.Lp() + appDevice.b() + StringTable.GetString18() + ex.Message, ex);
                        }
                    }
                    // The awaited value is itself a task, which the wait loop below collects.
                    ipCheckTaskQueue.Add(await throttle.A<Task<HostInfo>>(doCheckAsync));
                }

                // Counts every task taken from the queue, failed ones included.
                int processed = 0;

                /* wait all task are done */
                while (ipCheckTaskQueue.Count > 0)
                {
                    // Tasks still pending are left running, and the loop exits without taking
                    // them.
                    if (Cancellation.IsCancellationRequested)
                    {
                        if (this.Completed != null)
                        {
                            this.Completed(StringTable.ly());
                        }
                        break;
                    }
                    else
                    {
                        // WaitAny blocks the thread, and its index refers to the array copy, which
                        // has the same order as the list.
                        int index = Task.WaitAny(ipCheckTaskQueue.ToArray());
                        Task<HostInfo> c1 = ipCheckTaskQueue[index];
                        ipCheckTaskQueue.RemoveAt(index);

                        try
                        {
                            // The task has already finished, so await returns at once or rethrows
                            // its exception unwrapped.
                            HostInfo appDevice = await c1;
                            collector = null;
                            collector = await this.session.CreateCollectorAsync(appDevice.F(), appDevice.b(), appDevice.E(), this.groupName, this.timeout, true);
                            collectorList.Add(collector);

                            // The message names the host only when it has a non-empty name;
                            // otherwise it shows just the collector's address.
                            if (!String.IsNullOrEmpty(appDevice.b()))
                            {
                                this.Report(String.Format(StringTable.lZ(), appDevice.b(), collector.TargetHost.IPAddress));
                            }
                            else
                            {
                                this.Report(String.Format(StringTable.lz(), collector.TargetHost.IPAddress));
                            }

                        }
                        catch (Exception ex)
                        {
                            if (this.ErrorOccurred != null)
                            {
                                this.ErrorOccurred(StringTable.MA() + ex.Message, ex);
                            }
                        }

                        // With 4 targets, the third processed task gives 3 / 4 * 100 = 75.
                        float p1 = (float)++processed / (float)this.TargetCount * 100f;
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(new Seldevel.Model.ProgressChangedEventArgs
                            {
                                ProgressPercent = p1
                            });
                        }
                    }
                }
                // Set before Completed fires and before any collector starts.
                this.completion.SetResult(null);
            }

            // This fires in every case, so after cancellation Completed is raised twice with
            // different messages.
            if (this.Completed != null)
            {
                this.Completed(StringTable.Ma());
            }

            // Each collector is awaited in turn, including those built before a cancellation, and
            // one failure is reported without stopping the rest.
            foreach (var collector2 in collectorList)
            {
                try
                {
                    await collector2.StartAsync();
                }
                catch (Exception ex)
                {
                    if (this.ErrorOccurred != null)
                    {
                        this.ErrorOccurred(StringTable.MB() + ex.Message, ex);
                    }
                }
            }
        }
    }
}
