/*
 * Aggregate timing statistics for one record: minimum, maximum and average milliseconds, start and
 * end ticks, and completion flags.
 */
using System;

namespace CacheEntries;

/// <summary>
/// Aggregate statistics.
/// </summary>
public interface RecordBase
{
    float MinMs { get; set; }

    float MaxMs { get; set; }

    float AvgMs { get; set; }

    long EndTicks { get; set; }

    long StartTicks { get; set; }

    bool IsFailed { get; set; }

    bool IsComplete { get; set; }

    float Fraction { get; set; }

    long TotalBytes { get; set; }

    long Sequence { get; set; }

    short Level { get; set; }

    /// <summary>
    /// CreatedAt alone has no setter, so only the implementation sets it.
    /// </summary>
    DateTime CreatedAt { get; }

    int RowIndex { get; set; }
}
