using AppKit;
using D;
using Foundation;
using ObjCRuntime;
using System;
using System.Threading.Tasks;
using AppShell;
using App.StringTables;
using TraceWindows;

namespace Callbacks
{
    /// <summary>
    /// Handles deep links sent to the app.
    /// </summary>
    public class UrlEventHandler : NSObject
	{
        // Adapted from Chapter 45 - Handling Apple Events at https://developer.xamarin.com/guides/cross-platform/macios/mac-specific/

        const string GetUrlSelector = "handleGetURLEvent:withReplyEvent:";

        const uint KeyDirectObject = 757935405; // '----'

        private static UrlEventHandler instance;
        private static event Func<ParsedUrl, Task> DeepLinkReceived; // handle deep link
        private static event Func<ParsedUrl, Task> ZonePopupReceived; // handle deep link zone popup
        private static ParsedUrl pendingDeepLink;
        private static event Func<string, Task> DocumentReceived; // open file
        private static string pendingDocument;
        private static ParsedUrl pendingZonePopupDeepLink; // handle newly send deep link zone popup

        public static void AddRawUrlHandler(Func<ParsedUrl, Task> handler)
        {
            DeepLinkReceived += handler;
        }

        public static void RemoveRawUrlHandler(Func<ParsedUrl, Task> handler)
        {
            DeepLinkReceived -= handler;
        }

        public static void AddFallbackHandler(Func<ParsedUrl, Task> handler)
        {
            ZonePopupReceived += handler;
        }

        public static void RemoveFallbackHandler(Func<ParsedUrl, Task> handler)
        {
            ZonePopupReceived -= handler;
        }

        public static ParsedUrl GetLastParsedUrl()
        {
            return pendingDeepLink;
        }

        public static void SetLastParsedUrl(ParsedUrl value)
        {
            pendingDeepLink = value;
        }

        public static void AddRawUrlHandler(Func<string, Task> handler)
        {
            DocumentReceived += handler;
        }

        public static void RemoveRawUrlHandler(Func<string, Task> handler)
        {
            DocumentReceived -= handler;
        }

        public static string GetLastRawUrl()
        {
            return pendingDocument;
        }

        public static void SetLastRawUrl(string value)
        {
            pendingDocument = value;
        }

        public static ParsedUrl GetCurrentRequest()
        {
            return pendingZonePopupDeepLink;
        }

        public static void SetCurrentRequest(ParsedUrl value)
        {
            pendingZonePopupDeepLink = value;
        }

        private UrlEventHandler()
		{
			// Use ObjectiveC's Runtime class to convert C# string into a valid selector object
			var selector = new Selector(GetUrlSelector);

			// Set AppleEvent manager event handler
			NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, selector, AEEventClass.Internet, AEEventID.GetUrl);
		}

		public static void EnsureInstance()
		{
			if (instance == null)
				instance = new UrlEventHandler();
		}

		// Define the selector for your GetURL AppleEvent receptor
		// Use ExportAttribute to export the implemented method (and mark it as an Action)
		[Export(GetUrlSelector)]
		private async void HandleGetUrlEvent(NSAppleEventDescriptor urlEvent, NSAppleEventDescriptor replyEvent){

            try
            {
                // Get the URL passed in as the direct object of the event
                string url = urlEvent.ParamDescriptorForKeyword(KeyDirectObject).StringValue;
                ParsedUrl deepLink = new ParsedUrl(url);

                if (deepLink.IsValid())
                {
                    if (deepLink.GetCommand() == StringCache.DeepLinkCommand())
                    {
                        if (DeepLinkReceived != null)
                            await DeepLinkReceived(deepLink);
                        else
                            UrlEventHandler.SetLastParsedUrl(deepLink);
                    }
                    else if (deepLink.GetCommand() == StringCache.OpenFileCommand() || deepLink.GetCommand() == StringCache.OpenLocalFileCommand())
                    {
						// handle opening a local file
                        if (UrlEventHandler.DocumentReceived != null)
                            await UrlEventHandler.DocumentReceived(url);
                        else
                            UrlEventHandler.SetLastRawUrl(url);
                    }
					else
					{
                        if (UrlEventHandler.ZonePopupReceived != null)
                            await UrlEventHandler.ZonePopupReceived(deepLink);
                        else
                            UrlEventHandler.SetCurrentRequest(deepLink);
					}
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
		}
	}
}
