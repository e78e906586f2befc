namespace CacheEntries
{
    /// <summary>DataCollection's DataCollector name for flagging a sample set as following a gap (IsFlagged, as SampleNames.SetAfterLoss): it marks the oldest one it keeps.</summary>
    public static class SampleCollectorNames
    {
        public static void SetAvailable(this Sample sample, bool value)
        {
            sample.IsFlagged = value;
        }
    }
}
