namespace F
{
    /// <summary>The flexible (history) storage of the server and the period its data is kept for.</summary>
    public static class FlexStorage
    {
        /// <summary>
        /// How long the server keeps the samples of its sessions (ServerSettings.FlexStoragePeriod
        /// holds the value as an int).
        /// </summary>
        public enum StoragePeriod
        {
            Unlimited = 0,
            Day = 1,
            Week = 2,
            Month = 3,
            Year = 4
        }
    }
}
