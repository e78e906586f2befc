namespace Builders
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class Utility
    {
        /// <summary>
        /// Stands between a session and a host (module) in a web row ID; the same text the row IDs
        /// are split by (the web table's session separator).
        /// </summary>
        public static readonly string MODULE_SPACER = Text.StringTable.GetString45();
    }
}
