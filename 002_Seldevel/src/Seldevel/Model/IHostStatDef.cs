using System;
using System.Collections.Generic;
using Seldevel.Collectors;

namespace Seldevel.Model
{
    /// <summary>
    /// One statistic the collectors compute for a host over a time range (a latency, a loss, a count). The ping
    /// server lists them (IPingServer.GetAllHostStatDefs); stats requests name them by <see cref="StatTypeID"/>.
    /// </summary>
    public interface IHostStatDef
    {
        /// <summary>The statistic's id in stats requests and results.</summary>
        int StatTypeID { get; }

        /// <summary>The statistic's key (scripts and custom columns name statistics by it).</summary>
        string Name { get; }

        string DisplayName { get; }

        StatCategory StatCategory { get; }

        /// <summary>
        /// Tells, for the collectors of a session (null: any session), whether the statistic is computed
        /// without being asked for.
        /// </summary>
        Func<IReadOnlyCollection<ISessionCollector>, bool> GetAutoCollectDesireChecker();
    }
}
