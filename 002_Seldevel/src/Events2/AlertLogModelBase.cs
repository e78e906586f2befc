using System.Collections.Generic;
using Seldevel.Alerts;

namespace Events2;

/// <summary>
/// Provides facilities to manage alerts and alert log entries.
/// </summary>
public interface AlertLogModelBase
{
    /// <summary>
    /// Alert feed; acknowledged and unacknowledged alerts and flags.
    /// </summary>
    IEnumerable<AlertLogEntryModel> Entries { get; }
}
