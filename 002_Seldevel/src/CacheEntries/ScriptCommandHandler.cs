namespace CacheEntries
{
    /// <summary>
    /// Simple delegate for sending commands to Seldevel.Model.SidekickClient
    /// </summary>
    /// <param name="args">Any argments passed to the command</param>
    public delegate void ScriptCommandHandler(string javaScriptSrc, params object[] args);
}
