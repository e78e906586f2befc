namespace MagHubShared.Consts
{
    /// <summary>
    /// A hub session's tracing state.
    /// </summary>
    public enum TraceStatusEnum
    {
        Unknown,
        Active,
        Paused,
        Closed
    }
}
