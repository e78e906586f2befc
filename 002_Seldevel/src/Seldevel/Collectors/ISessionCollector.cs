namespace Seldevel.Collectors
{
    /// <summary>
    /// A collector as a statistic definition sees it when it decides whether to be collected for a session
    /// (<see cref="Seldevel.Model.IHostStatDef.GetAutoCollectDesireChecker"/>).
    /// </summary>
    public interface ISessionCollector
    {
    }
}
