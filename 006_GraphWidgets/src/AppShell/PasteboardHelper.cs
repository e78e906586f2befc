/*
 * Puts plain text on the general pasteboard, declaring the string type first so it replaces the
 * previous contents; null values are ignored.
 */
using AppKit;

namespace AppShell
{
    public static class PasteboardHelper
    {
        public static void CopyToPasteboard(string value)
        {
            if (value != null) SetPasteboardString(NSPasteboard.GeneralPasteboard, value);
        }

        public static void SetPasteboardString(this NSPasteboard thisPasteboard, string value)
        {
            thisPasteboard.DeclareTypes(pasteboardTypesArray, null);
            thisPasteboard.SetStringForType(value, pasteboardTypesArray[0]);
        }

        static string[] pasteboardTypesArray = new string[] { NSPasteboard.NSPasteboardTypeString };
    }
}
