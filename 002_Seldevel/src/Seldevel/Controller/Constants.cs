namespace Seldevel.Controller
{
    /// <summary>Keys the hub service puts in the data of the exceptions it relays.</summary>
    public static class Constants
    {
        /// <summary>The key of the hub object id an exception bundle came with.</summary>
        public const string OBJECTID = nameof(OBJECTID);
    }
}
