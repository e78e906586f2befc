namespace MagHubClient
{
    /// <summary>
    /// Why a hub stream connection ended or was refused.
    /// </summary>
    public enum StreamConnectionResult
    {
        Success,
        /// <summary>The hub could not be reached.</summary>
        ServerUnavailable,
        /// <summary>The hub does not know the client's ID and key.</summary>
        Unauthorized,
        /// <summary>The client was deleted at the hub.</summary>
        ClientDeleted,
        /// <summary>The client belongs to another hub; its config link must be renewed.</summary>
        WrongHub,
        /// <summary>The stream failed while reading.</summary>
        ReadFailure
    }
}
