namespace Seldevel.Alerts.Actions
{
    // The alert actions' resource strings (Strings.resx) are not in the first commit: their text is lost, so each reads blank.
    internal static class Strings
    {
        public static string Feature_ActionPath_Action_PlaySound_TypeName => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_Adding => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_Error_SummaryNotFound1 => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_Error_SummaryNotFound2 => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_Error_SummaryNotSpecified => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_HostHas => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_HostIsNoLongerInSummary => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_HostIsNowInSummary => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_JsonStatusKey => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_Removing => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_TheSummary => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_To => string.Empty;
        public static string Feature_Alerts_Action_ModifySummary_TypeName => string.Empty;
        public static string Feature_Alerts_Action_PlaySound_Error_HandlerNotSet => string.Empty;
        public static string Feature_Alerts_Action_PlaySound_Result => string.Empty;
        public static string Feature_Alerts_Action_PlaySound_TestResult_StatusKey => string.Empty;
        public static string Feature_Alerts_Action_PlaySound_TestResult_StatusValue => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_AddCommentFullRouteTrace => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_AddCommentNonFullRouteTrace => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_Emoji => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_TestResult_StatusKey => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_TestResult_StatusValue => string.Empty;
        public static string Feature_Alerts_Action_RouteAdjustment_TypeName => string.Empty;
    }
}
