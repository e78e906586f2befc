namespace App.Networking
{
    /// <summary>
    /// Defines types of traces that can be run.
    /// </summary>
    public enum TraceType
    {
        /// <summary>
        /// UDP Destination Unreachable Port traces.
        /// </summary>
        UdpOutgoing,

        /// <summary>
        /// UDP Destination Unreachable Port traces.
        /// </summary>
        UdpIncoming,

        /// <summary>
        /// ICMP Echo Request (Ping) traces.
        /// </summary>
        IcmpOutgoing,

        /// <summary>
        /// ICMP Echo Request (Ping) traces.
        /// </summary>
        IcmpIncoming,

        /// <summary>
        /// TCP SYN traces.
        /// </summary>
        TcpSynOutgoing,

        /// <summary>
        /// TCP SYN traces.
        /// </summary>
        TcpSynIncoming,

        /// <summary>
        /// TCP SYN-ACK traces.
        /// </summary>
        TcpSynAckOutgoing,

        /// <summary>
        /// TCP SYN-ACK traces.
        /// </summary>
        TcpSynAckIncoming,

        /// <summary>
        /// Disable all trace types, outgoing or incoming.
        /// </summary>
        None,
    }
}
