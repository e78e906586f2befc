/*
 * Shows a modal window with an HTML message, an OK button, a popup of notification delays and an
 * update button. The OK button and popup items record a notification method and delay in
 * PlatformSettings, save them and close the window. The update button, or an HTML command matching
 * a cached string, downloads the archive at downloadUrl into a temp file behind a cancellable
 * progress sheet, extracts it with an external process, schedules a launch of the extracted bundle
 * and terminates the app. With betaExpired set, cancelling the download calls PrepareForExit and
 * OK calls HubServer.AppUpdateService.a().
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp;
using LocalizationResources;
using IxdaRex;
using App.StringTables;

namespace IxdaRex.Mac
{
	[System.Reflection.Obfuscation (ApplyToMembers = true)]
	public class NewVersionModalController : BetterModalController
	{
		protected static BetterModalController ExistingInstance;

        PlatformSettings Settings;
        NewVersionHtmlView htmlView;
        string downloadUrl;
        readonly bool _betaExpired;
        
        const float DefaultWidth = 500;
        
        protected override BetterModalController CurrentInstance {
        	get { return ExistingInstance; }
        	set { ExistingInstance = value; }
        }

		/// <summary>
		/// The window starts 1 point tall; its real height is set from the rendered HTML further
		/// down.
		/// </summary>
		public NewVersionModalController(string htmlMessage, string downloadUrl, PlatformSettings settings, bool betaExpired = false) :
		base(new NSWindow(new CGRect(0, 0, DefaultWidth, 1), NSWindowStyle.Closable | NSWindowStyle.Titled, NSBackingStore.Buffered, false)
				{ AutorecalculatesKeyViewLoop = true })
        {
        	this.downloadUrl = downloadUrl;
            this.Settings = settings;
            _betaExpired = betaExpired;
            
            window.Title = AppShell.AppDelegate.a ();
            window.StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled;
			window.ContentView = new CustomContentView ();

            htmlView = new NewVersionHtmlView(htmlMessage);
            htmlView.BundleHelper.A (HtmlView_BundleHelper_CommandClick);
            htmlView.LiteHtmlContainer.Size = new LiteHtmlSize (window.ContentView.Bounds.Width, 1);
            
            // Renders at the content width first so the document reports its natural size.
            htmlView.LiteHtmlContainer.Document.Render ((int) window.ContentView.Bounds.Width);
            var viewHeight = htmlView.LiteHtmlContainer.Document.Height ();
            var viewWidth = htmlView.LiteHtmlContainer.Document.Width ();
            // Width is clamped between 500 and 800: a document 650 wide keeps 650, 300 becomes 500
            // and 1200 becomes 800.
            viewWidth = (int) Math.Max (Math.Min (viewWidth, 800), DefaultWidth);
            htmlView.Frame = new CGRect (0, 0, viewWidth, viewHeight);
            htmlView.SetViewport (htmlView.Frame);
            window.ContentView.AddSubview(htmlView);

            int inset = 10, buttonHeight = 30, buttonWidth = 100, popupWidth = 30;

            // Height leaves room for one button row plus a 10-point inset above and below it.
            var actualSize = new CGSize (htmlView.Bounds.Width, viewHeight + buttonHeight + inset * 2);
            window.SetContentSize (actualSize);

            // Controls are laid out right to left along the bottom; in the flipped content view y
            // is the height minus 40. At width 500 the update button sits at x 390, the popup
            // spans 350 to 380 and this button spans 230 to 330.
            var okayButton = new NSButton(new CGRect(actualSize.Width - buttonWidth * 2 - inset * 2 - popupWidth, actualSize.Height - buttonHeight - inset, buttonWidth, buttonHeight))
            {
                Title = Strings.DialogOkayButton,
                BezelStyle = NSBezelStyle.RegularSquare
            };

            okayButton.Activated += OkayButton_Activated;
            window.ContentView.AddSubview(okayButton);

			// The popup pulls down, so this first item only serves as its title and has no
			// handler. Tags carry the choice to OkayButton_Activated: 0 and positive values are
			// days of delay, -1 and -2 change the notification method.
			var popupItems = new NSMenu ();
			popupItems.AddItem (new NSMenuItem (StringCache.q ()));
			var popupItem = new NSMenuItem (StringCache.gp ()){Tag = 0};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gQ ()) { Tag = -1 };
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gq ()){Tag = 1};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gR ()){Tag = 3};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gr ()){Tag = 7};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gS ()){Tag = 14};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gs ()){Tag = 30};
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);
			popupItem = new NSMenuItem (StringCache.gT ()){ Tag = -2 };
			popupItem.Activated += OkayButton_Activated;
			popupItems.AddItem (popupItem);

			var okayPopup = new NSPopUpButton (new CGRect (
				actualSize.Width - buttonWidth - inset * 2 - popupWidth,
				actualSize.Height - buttonHeight - inset,
				popupWidth,
				buttonHeight), true) {
					BezelStyle = NSBezelStyle.RegularSquare,
					Menu = popupItems,
					Title = StringCache.q ()
				};
				
			window.ContentView.AddSubview (okayPopup);

            var updateButton = new NSButton(new CGRect(actualSize.Width - buttonWidth - inset, actualSize.Height - buttonHeight - inset, buttonWidth, buttonHeight)) {
                Title = StringCache.gt (),
                BezelStyle = NSBezelStyle.RegularSquare,
            };

            updateButton.Activated += DownloadButton_Activated;
            window.ContentView.AddSubview(updateButton);

            Show();
        }

        void HtmlView_BundleHelper_CommandClick(string command)
        {
        	if (command == StringCache.gU ()) {
        		DownloadButton_Activated (null, null);
        	}
        }

        async Task DownloadUpdate()
        {
        	var tempFile = System.IO.Path.GetTempFileName ();
        	
			// The sheet's cancel token is checked before each read and passed into it, so
			// cancelling raises OperationCanceledException, which DownloadButton_Activated
			// catches.
			var progressSheet = Mac.LoadingSheet.Show (false, StringCache.CachedString980 (), window);
            var httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler ());
            // ResponseHeadersRead returns once the headers arrive, letting the body stream through
            // the loop below instead of being buffered whole.
            var downloadResponse = await httpClient.GetAsync(downloadUrl, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, progressSheet.CancelToken.Token);

            if (!downloadResponse.IsSuccessStatusCode) {
                throw new Exception(string.Format(StringCache.CachedString981(), downloadResponse.StatusCode));
            }

            // Without a Content-Length header totalBytes is -1 and no progress is reported.
            var totalBytes = downloadResponse.Content.Headers.ContentLength ?? -1;
            var trackProgress = (totalBytes != -1);

            // FileMode.Open works because GetTempFileName has already created the empty file.
            var writer = new System.IO.BinaryWriter(new System.IO.FileStream(tempFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite));            
            var downloadStream = await downloadResponse.Content.ReadAsStreamAsync();
            
            var bytesRead = 0L;
            var buffer = new byte[150*1000];
            var isMoreToRead = true;

            do {
				var token = progressSheet.CancelToken.Token;
				token.ThrowIfCancellationRequested ();

                var bytesReadFromStream = await downloadStream.ReadAsync(buffer, 0, buffer.Length, progressSheet.CancelToken.Token);
                
                if (bytesReadFromStream == 0) {
                    isMoreToRead = false;
                }
                else {
                    writer.Write(buffer, 0, bytesReadFromStream);
                    bytesRead += bytesReadFromStream;
                    
                    if (trackProgress) {
                        // For example, 150,000 of 3,000,000 bytes gives 5 percent.
                        progressSheet.ProgressPercent = (bytesRead * 1.0 / (totalBytes * 1.0) * 100.0);
                    }
                }
            }
            while (isMoreToRead);

            downloadStream.Close();
            writer.Close();
            progressSheet.CancelToken.Cancel();

            InstallUpdate(tempFile);
        }
        
        /// <summary>
        /// Runs an external program at a cached path with the archive, a cached argument and the
        /// output directory, blocks until it exits, and treats exit status 0 as success.
        /// </summary>
        bool ExtractTask (string zipFile, string outputDir)
        {
        	var task= new NSTask();
			task.LaunchPath = StringCache.ep ();
			task.Arguments = new string[] { zipFile, StringCache.eQ (), outputDir };
			task.Launch ();
			task.WaitUntilExit ();
			
			var status = task.TerminationStatus;
			
			return status == 0;
        }

        void InstallUpdate (string downloadedZip)
        {
			// A random name under the temp path gives each install its own extraction directory.
			var tempExtractDir = System.IO.Path.Combine (System.IO.Path.GetTempPath (), System.IO.Path.GetRandomFileName ());
			System.IO.Directory.CreateDirectory (tempExtractDir);
			var extracted = ExtractTask (downloadedZip, tempExtractDir);
			
			// On failure only an alert is shown and the app keeps running.
			if(!extracted) {
				var alert = new NSAlert ();
				alert.InformativeText = StringCache.gu ();
				alert.RunModal ();
				return;
			}
			
			// Takes the first directory matching a cached pattern; if none match, indexing throws
			// and the error dialog in DownloadButton_Activated reports it.
			var extractedBundle = System.IO.Directory.GetDirectories (tempExtractDir, StringCache.gV ())[0];

			// The launch is handed to AppDelegate.C before shutdown begins, then PrepareForExit,
			// CloseAllWindows and Terminate run in that order.
			AppShell.AppDelegate.C(delegate {
				LaunchBundleForInstall (extractedBundle);
			});
             
            AppShell.AppDelegate.PrepareForExit ();
            AppShell.AppDelegate.CloseAllWindows ();
            
            NSApplication.SharedApplication.Terminate (AppShell.AppDelegate.A ());
        }
        
        void LaunchBundleForInstall (string extractedBundle)
        {
        	var task = new NSTask();
			// The argument string joins cached fragments around the current bundle path and the
			// extracted bundle; the process is launched without waiting for it.
			var restartWithArgument = StringCache.gv () + NSBundle.MainBundle.BundlePath + StringCache.Dd ();
			
			task.LaunchPath = StringCache.EO ();
			task.Arguments = new string[] { StringCache.Eo (), StringCache.EP () + extractedBundle + StringCache.gW () + restartWithArgument };
			task.Launch ();
        }
        
        /// <summary>
        /// An async void event handler: nothing awaits it, so every exception from the download has
        /// to be handled here.
        /// </summary>
        async void DownloadButton_Activated (object sender, EventArgs e)
        {
            try {
                await DownloadUpdate ();
            }
            catch (OperationCanceledException) {
                // A cancelled download of an expired beta still prepares the app for exit.
                if (_betaExpired) {
                    AppShell.AppDelegate.PrepareForExit ();
                }
            }
            catch (Exception ex) {
                TraceWindows.ExceptionReporter.Instance.ShowErrorDialog (ex);
            }
        }

		void OkayButton_Activated (object sender, EventArgs e)
        {
        	// Buttons are not menu items and leave tag at 0, so the OK button behaves like the
        	// tag-0 menu item.
        	var tag = 0;
        	
        	if (sender is NSMenuItem) {
				var senderMenuItem = (NSMenuItem) sender;
				tag = (int) senderMenuItem.Tag;
			}

       		if (tag == 0) {
				Settings.DelayVersionNotificationTill = DateTime.Now;
				Settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
       		}
       		else if (tag < 0) {
       			if (tag == -2) { // Never notify me
       				Settings.NotifyVersionMethod = NotifyVersionMethod.Never;
       			} else if (tag == -1) { // Notify me with new versions
       				Settings.NotifyVersionMethod = NotifyVersionMethod.NextVersion;
       			}
       			
       			Settings.DelayVersionNotificationTill = default (DateTime);
       		}
       		else {
    			// A tag of 7 sets the delay to seven days from now.
    			Settings.DelayVersionNotificationTill = DateTime.Now.AddDays (tag);
	       		Settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
       		}
       		
			AppShell.AppDelegate.SaveSettings ();

            window.Close();
            if (_betaExpired) {
                HubServer.AppUpdateService.a ();
            }
        }
        
		/// <summary>
		/// Flipped so the button frames above measure y from the top of the content area.
		/// </summary>
		private class CustomContentView : NSView 
		{
			public override bool IsFlipped {
				get {
					return true;
				}
			}
		}
    }
}
