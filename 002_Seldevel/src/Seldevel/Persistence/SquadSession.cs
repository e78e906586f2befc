namespace Seldevel.Persistence
{
    /// <summary>A session of a squad: its config, trace interval and running state (0 paused, 1 running, 2 admin paused).</summary>
    public class SquadSession : ISquadSession
    {
        public int DbID { get; set; }

        public string SessionID { get; set; }

        public int SquadDbID { get; set; }

        public string ConfigID { get; set; }

        public int TraceInterval { get; set; }

        public int RunningState { get; set; }

        public string SentinelID { get; set; }
    }
}
