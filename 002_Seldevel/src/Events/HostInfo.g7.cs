namespace Events
{
    /// <summary>Short names of <see cref="HostInfo"/> as the host scanner calls them.</summary>
    public static class HostInfoG7Names
    {
        /// <summary>The target's name, or its address when it is one (the collector's display name).</summary>
        public static string F(this HostInfo host) => host.GetName();
    }
}
