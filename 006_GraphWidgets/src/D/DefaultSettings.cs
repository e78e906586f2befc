namespace D
{
    /// <summary>
    /// The texts of the application's confirmation and sign-out dialogs. Their text is lost with the
    /// string tables: the data is spaces and each text is its slice, so every text reads blank.
    /// </summary>
    public sealed class DefaultSettings
    {
        private static readonly string data = new string(' ', 5 * 8);

        public static DefaultSettings Instance { get; } = new DefaultSettings();

        public static DefaultSettings A => Instance;

        private DefaultSettings()
        {
        }

        private static string Slice(int index) => data.Substring(index * 8, 8).Trim();

        /// <summary>The question before quitting.</summary>
        public string adw => Slice(0);

        /// <summary>The question before saving.</summary>
        public string adX => Slice(1);

        /// <summary>The lead of a confirmation of a given message.</summary>
        public string adx => Slice(2);

        /// <summary>The body of the sign-out question.</summary>
        public string SignOutAlertBodyGeneral => Slice(3);

        /// <summary>The question before a configuration or activation link is applied (the accounts listed).</summary>
        public string ConfigOrActivationUrlProceedDialogAccountsList => Slice(4);
    }
}
