using System;
using System.Threading.Tasks;
using Caching;

namespace App.Networking
{
    // The store's page as callers reach it: CollectorService reads it as GetRepository() and a()
    // (ScanController offers GetRepository/SetRepository), the hub ingest reports sample times.
    public partial interface DataValidator
    {
        PageCache GetRepository() => Repository;

        void SetRepository(PageCache value) => Repository = value;

        /// <summary>The store's page (same as <see cref="GetRepository"/>).</summary>
        PageCache a() => GetRepository();

        /// <summary>Notes that a sample taken at <paramref name="sampleTime"/> was added to the collector.</summary>
        Task ReportSampleTimeAsync(DateTime sampleTime)
        {
            GetRepository()?.ReportSampleTime(sampleTime);
            return Task.CompletedTask;
        }
    }
}
