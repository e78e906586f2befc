namespace MagHubClient
{
    public static class MagHubClientConnectionStateExt
    {
        /// <summary>
        /// True while the stream to the hub is open.
        /// </summary>
        public static bool IsConnected(this MagHubClientConnectionState state)
        {
            return state == MagHubClientConnectionState.Connected;
        }
    }
}
