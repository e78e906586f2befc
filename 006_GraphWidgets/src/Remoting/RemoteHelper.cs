namespace Remoting
{
    /// <summary>
    /// Which kind of process this is for the remoting layer: the application with its windows
    /// (<see cref="ConstructType.Headed"/>) or the helper service. Set once at the start.
    /// </summary>
    public static class RemoteHelper
    {
        public static ConstructType ProcessType { get; private set; } = ConstructType.Local;

        public static bool IsHeaded => ProcessType == ConstructType.Headed;

        public static void Init(ConstructType processType)
        {
            ProcessType = processType;
        }
    }
}
