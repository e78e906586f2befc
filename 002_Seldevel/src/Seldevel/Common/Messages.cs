namespace Seldevel.Common
{
    // The alert texts of the first commit's resources (Messages.resx) are not in it: their text is lost, so each reads blank.
    internal static class Messages
    {
        public static string Alert_SaveImage_FileName_Host => string.Empty;

        /// <summary>The date format of a saved image's name; blank, so the time's general text (made file-name safe) is used.</summary>
        public static string Alert_SaveImage_FileName_Time => string.Empty;

        public static string Alert_Log_ActionResult_File => string.Empty;

        public static string Alert_Log_ActionResult_Result => string.Empty;

        public static string Alert_Log_ActionResult_FileSaved => string.Empty;
    }
}
