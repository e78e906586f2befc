using System;

namespace CacheEntries
{
    /// <summary>The method forms callers use for <see cref="RecordBase"/>'s properties.</summary>
    public static class RecordBaseNames
    {
        public static DateTime GetCreatedAt(this RecordBase r) => r.CreatedAt;
        public static bool GetIsFailed(this RecordBase r) => r.IsFailed;
        public static bool GetIsComplete(this RecordBase r) => r.IsComplete;
        public static long GetEndTicks(this RecordBase r) => r.EndTicks;
        public static long GetStartTicks(this RecordBase r) => r.StartTicks;
        public static float GetMinMs(this RecordBase r) => r.MinMs;
        public static float GetMaxMs(this RecordBase r) => r.MaxMs;
        public static float GetAvgMs(this RecordBase r) => r.AvgMs;
        public static float GetFraction(this RecordBase r) => r.Fraction;
        public static long GetSequence(this RecordBase r) => r.Sequence;
        public static short GetLevel(this RecordBase r) => r.Level;
        public static long GetTotalBytes(this RecordBase r) => r.TotalBytes;
        public static int GetRowIndex(this RecordBase r) => r.RowIndex;
    }
}
