namespace LocalizationResources
{
    // The localized resources of the first commit are not in it: their text is lost, so each reads blank.
    public static class Strings
    {
        public static string ClearCloudSettingsAndSignInOtherAccount => string.Empty;
        public static string CloudConnectControllerDeprecatedMessage => string.Empty;
        public static string DialogCancelButton => string.Empty;
        public static string DialogCloseButton => string.Empty;
        public static string DialogOkayButton => string.Empty;
        public static string DnsCancelLookup => string.Empty;
        public static string DnsLookingUpMessage => string.Empty;
        public static string DnsLookingUpTitle => string.Empty;
        public static string DoNotStop => string.Empty;
        public static string EditionNameFree => string.Empty;
        public static string EditionNamePro => string.Empty;
        public static string EditionNameStandard => string.Empty;
        public static string FreeLimitationSimultaneousTargets => string.Empty;
        public static string FreeTimegraphLimitation => string.Empty;
        public static string HostRenameMenu => string.Empty;
        public static string ImageExportDialogTitle => string.Empty;
        public static string ImageExportWatermark => string.Empty;
        public static string InvalidTraceTarget => string.Empty;
        public static string LicenseEntryKeycodeRequired => string.Empty;
        public static string LicenseEntryUsernameRequired => string.Empty;
        public static string LicenseServerCheckRequired => string.Empty;
        public static string ManualTraceFinalHopComment => string.Empty;
        public static string ManualTraceFullRouteComment => string.Empty;
        public static string MenuAppQuit => string.Empty;
        public static string PP2FileDialogSaveTitle => string.Empty;
        public static string PP2FileLoadingCancelButton => string.Empty;
        public static string PPSampleFileLoading => string.Empty;
        public static string PowerUpLaterMessage => string.Empty;
        public static string ScreenShotFooterText => string.Empty;
        public static string ScreenShotFooterWithoutEditionText => string.Empty;
        public static string ScreenShotHeaderIPLabel => string.Empty;
        public static string ScreenShotHeaderSamplesTimed => string.Empty;
        public static string ScreenShotHeaderSummaryLabel => string.Empty;
        public static string ScreenShotHeaderSummaryTargetCountLabel => string.Empty;
        public static string ScreenShotHeaderTargetLabel => string.Empty;
        public static string SentinelComboBoxCreateANewOption => string.Empty;
        public static string SentinelComboBoxDisabledOption => string.Empty;
        public static string SentinelComboBoxLocalMachineOption => string.Empty;
        public static string SignOutDialogTitle => string.Empty;
        public static string StandardLimitationSimultaneousTargets => string.Empty;
        public static string StatusBarMenuHideWindows => string.Empty;
        public static string StatusBarMenuShow => string.Empty;
        public static string StopAndTurnOffCloudFeatures => string.Empty;
        public static string SupportTicketDialogEmailInvalid => string.Empty;
        public static string SupportTicketDialogEmailRequired => string.Empty;
        public static string SupportTicketDialogNameRequired => string.Empty;
        public static string SupportTicketDialogSendNow => string.Empty;
        public static string SupportTicketDialogSending => string.Empty;
        public static string SupportTicketDialogSent => string.Empty;
        public static string SwitchModeRestartPrompt => string.Empty;
        public static string SwitchModeRestartTitle => string.Empty;
        public static string TextFileExportSaveDialogTitle => string.Empty;
        public static string TimeGraphContextMenuHideGraph => string.Empty;
        public static string TimeGraphContextMenuResetFocus => string.Empty;
        public static string TimeGraphHistoryAnalysisNag => string.Empty;
        public static string TimeGraphHopLabel => string.Empty;
        public static string TimeGraphLatencyAxisLabel => string.Empty;
        public static string TimeGraphLatencyAxisLabelShort => string.Empty;
        public static string TimeGraphPacketLossLabel => string.Empty;
        public static string TimeGraphPacketLossLabelShort => string.Empty;
        public static string TraceGraphRoundTrip => string.Empty;
        public static string TraceGraphRowMenuClipboardCopyIP => string.Empty;
        public static string TraceGraphRowMenuClipboardCopyName => string.Empty;
        public static string TraceGraphRowMenuHideTimeGraph => string.Empty;
        public static string TraceGraphRowMenuShowTimeGraph => string.Empty;
        public static string TraceGraphRowMenuTraceFinalHopOnly => string.Empty;
        public static string TraceGraphRowMenuTraceFullRoute => string.Empty;
    }
}
