using Seldevel.Controller;

namespace TraceWindows
{
	/// <summary>The trace window's names for the ping server's sentinel online/offline event.</summary>
	public static class PingServerSentinelNames
	{
		public static void AddSentinelStatusHandler(this IPingServer server, SentinelOnlineStatusChangedHandler handler)
		{
			if (server != null)
				server.MagnetoSentinelOnlineStatusChanged += handler;
		}

		public static void RemoveSentinelStatusHandler(this IPingServer server, SentinelOnlineStatusChangedHandler handler)
		{
			if (server != null)
				server.MagnetoSentinelOnlineStatusChanged -= handler;
		}
	}
}
