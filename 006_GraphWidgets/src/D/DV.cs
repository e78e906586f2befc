namespace D
{
    /// <summary>
    /// A support request made outside the ticket dialog (the web interface): who sends it, the problem, a
    /// subject for the report's exception, and the web client's log.
    /// </summary>
    public class DV
    {
        public DV(string name, string email, string message, string subject, string webLog)
        {
            Name = name;
            Email = email;
            Message = message;
            Subject = subject;
            WebLog = webLog;
        }

        public string Name { get; }

        public string Email { get; }

        public string Message { get; }

        public string Subject { get; }

        public string WebLog { get; }

        /// <summary>The sender's name.</summary>
        public string A() => Name;

        /// <summary>The sender's e-mail address.</summary>
        public string a() => Email;

        /// <summary>The problem described.</summary>
        public string B() => Message;

        /// <summary>The web client's log.</summary>
        public string b() => WebLog;

        /// <summary>The subject (the message of the report's exception).</summary>
        public string C() => Subject;
    }
}
