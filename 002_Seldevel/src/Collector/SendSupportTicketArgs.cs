using Events;

namespace Collector
{
    /// <summary>A support ticket request: who sends it, from where, the problem and the web client's log.</summary>
    public class SendSupportTicketArgs : IRemoteRecord
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Source { get; set; }

        public string ProblemStatement { get; set; }

        public string WebClientLog { get; set; }

        string IRemoteRecord.FirstValue { get => Name; set => Name = value; }

        string IRemoteRecord.SecondValue { get => Email; set => Email = value; }

        string IRemoteRecord.ThirdValue { get => Source; set => Source = value; }

        string IRemoteRecord.FourthValue { get => ProblemStatement; set => ProblemStatement = value; }

        string IRemoteRecord.FifthValue { get => WebClientLog; set => WebClientLog = value; }
    }
}
