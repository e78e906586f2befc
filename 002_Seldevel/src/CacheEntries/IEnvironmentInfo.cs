using System;
using Caching;
using Seldevel.Common;

namespace CacheEntries
{
    /// <summary>
    /// Provides information about the current operating environment
    /// </summary>
    public interface IEnvironmentInfo
    {
        /// <summary>
        /// Operating system the product is currently running on
        /// </summary>
        ProductOS CurrentOS { get; }

        /// <summary>
        /// Referance to the instance of machine defined in Shared
        /// </summary>
        cO Machine { get; }

        /// <summary>
        /// Enumeration representing the form factor of the device
        /// </summary>
        ChartType FormFactor { get; }

        /// <summary>
        /// Version hash for the running machine
        /// </summary>
        string VersionHash { get; }

        /// <summary>
        /// CPU core count for the running machine
        /// </summary>
        string CpuCoreCount { get; }

        /// <summary>
        /// Operating system information for the running machine
        /// </summary>
        string OsDescription { get; }

        /// <summary>
        /// Runtime information 
        /// </summary>
        string RuntimeInfo { get; }
    }
}
