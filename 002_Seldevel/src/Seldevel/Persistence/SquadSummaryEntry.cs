namespace Seldevel.Persistence
{
    /// <summary>One host of a squad's summary.</summary>
    public class SquadSummaryEntry : ISquadSummaryEntry
    {
        public int DbID { get; set; }

        public int SummaryDbID { get; set; }

        public int SquadDbID { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }
    }
}
