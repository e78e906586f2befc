namespace App.Common
{
    /// <summary>
    /// The context a script engine is handed with its resource loader (<see cref="EngineEventHandler"/>).
    /// No caller in the program reads its members yet.
    /// </summary>
    public class ResourceContext
    {
    }
}
