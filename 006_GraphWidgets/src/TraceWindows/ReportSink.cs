namespace TraceWindows
{
    /// <summary>Where the report client writes a line it could not put into its log (its own failures).</summary>
    public delegate void ReportSink(string line);
}
