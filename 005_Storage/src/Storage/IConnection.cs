namespace Storage
{
    /// <summary>
    /// A connection to the session store, as the index sees it.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// The session a database index is opened for: the index keeps the factory it is given and
        /// creates one when it needs to know which session's databases it serves.
        /// </summary>
        public class SessionContext
        {
            public SessionContext(string location)
            {
                Location = location;
            }

            /// <summary>The session's string id (the token its databases are filed under).</summary>
            public string Location { get; }
        }
    }
}
