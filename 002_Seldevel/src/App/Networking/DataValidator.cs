/*
 * Declares the asynchronous contract for a scan data source: reading, saving and purging cached
 * records, retrying and summarizing sessions, building timing batches and starting scans. It holds
 * only signatures, so results, ordering and error behavior come from each implementing class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caching;
using CacheEntries;
using Collector;
using Sessions;
using Seldevel.Controller;
using Seldevel.Model;
using HostEntry = Collector.HostEntry;

namespace App.Networking
{
    public partial interface DataValidator
    {
        Task<IHistoryReader> GetScanResult(long id);

        Task<List<CacheEntry>> GetRecords(long id, TimeSpan hopDataPeriod);

        Task DeleteRecord(long watchdogInterval);

        Task<bool> RetrySession(string host, int port);

        Task<(List<int> rows, int appliedRange, long updateNumber)> SummarizeSession(ICollectorOptions matrixSettings, DateTime negotiatedStartTime, DateTime endTime);

        TimingRecord CreateBatch(IEnumerable<Sample> columnIdentifiers, HostEntry hopIndex, DateTime startTime);

        /// <summary>
        /// expectedStatus is a Func, so the implementation reads the status each time it invokes it
        /// rather than once when the scan starts.
        /// </summary>
        Task StartScan(string sessionTitle, DateTime startTime, TimeSpan traceInterval, Profiler traceMode, Hosts targetHosts, Func<CollectorStatus> expectedStatus);
        PageCache Repository { get; set; }

        Task<bool> HasActivity(ICollectorOptions matrixSettings, DateTime sessionStartTime, DateTime updatedEndTime, DateTime dataWindowStartTime);
        
        event EventHandler<ScanUpdateArgs> Updated;

        Task PurgeBefore(DateTime newStartTime);

        Task SaveRecord(CacheEntry wt);
    }
}
