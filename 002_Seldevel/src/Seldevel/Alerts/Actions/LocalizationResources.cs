namespace Seldevel.Alerts.Actions
{
    // The alert actions' localized resources are not in the first commit: their text is lost, so each reads blank.
    internal static class LocalizationResources
    {
        internal static class Action
        {
            public static string CollectorNotFoundOrNotHardware => string.Empty;

            public static string SaveToFile => string.Empty;
        }
    }
}
