namespace a
{
    /// <summary>How this process runs: as the helper service (or its client with the engine in the service).</summary>
    public static class RuntimeOptions
    {
        public static bool IsServiceMode { get; set; }
    }
}
