using Seldevel.Controller;

namespace Seldevel.Persistence
{
    /// <summary>The outcome of opening a squad.</summary>
    public class OpenSquadResult : IOpenSquadResult
    {
        public OpenSquadResultStatus Status { get; set; }
    }
}
