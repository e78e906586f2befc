/*
 * Installs a downloaded application update and builds HTTP clients with a custom TLS trust check.
 * InstallUpdate writes the update bytes into a fresh cache folder, unzips them with the system
 * unzip tool, and swaps the running bundle for the extracted app through NSFileManager. It
 * restarts the application on success and logs and forwards every stage as progress. The factory
 * attaches a trust override that accepts a server only when the system trust evaluation succeeds.
 */
using System;
using Foundation;
using App.StringTables;
namespace GraphWidgets
{
	public class UpdateInstaller
	{
		NLog.Logger logger;
		public UpdateInstaller(e.ApplicationContext applicationContext, Func<string> getResourcePath)
		{
			this.applicationContext = applicationContext;
			this.getResourcePath = getResourcePath;
			logger = AppShell.DirectoryLocator.GetLogManager().GetLogger("autoupdate");
			
		}
		/// <summary>
		/// Every message is logged; it is also sent as progress only when the context yields
		/// unlocked data that has a client.
		/// </summary>
		void SentinelProgress(string text)
		{
			logger.Info("(AutoUpdate Progress)"+text);
			applicationContext.GetDataIfUnlocked()?.SentinelClient?.SendAutoUpdateProgress(text);
		}

		public void InstallUpdate(D.AvailableUpdateInfo info)
		{
			try
			{
				// The GUID keeps repeated installs of the same version apart, e.g.
				// Update_Download_Cache/2.1_<guid>/Dump_2.1.zip.
				var guid = System.Guid.NewGuid();
				var container = System.IO.Path.Combine(getResourcePath(),string.Format("Update_Download_Cache/{0}_{1}", info.GetVersion(), guid));
				var dump = System.IO.Path.Combine(container, "Dump_" + (info.GetVersion() ?? "Unknown") + ".zip");
				System.IO.Directory.CreateDirectory(container);
				System.IO.File.WriteAllBytes(dump, info.GetBytes());
				SentinelProgress("Successfully downloaded new Sentinel "+info.GetVersion()+" to: "+dump + StringCache.ProgressMessageSuffix());

				var newSentinel = ExtractNewSentinel(dump, container);

				if (newSentinel == null)
				{
					SentinelProgress("Failed to extract the new Sentinel.app");
					return;
				}
				SentinelProgress("Successfully extracted Sentinel " + info.GetVersion()+ " to: "+container + StringCache.ProgressMessageSuffix());
				var newSentinelPath = Foundation.NSUrl.CreateFileUrl (NSBundle.MainBundle.BundlePath, true, null);
				var oldSentinelPath = Foundation.NSUrl.CreateFileUrl (newSentinel.FullName, true, null);
				var nsFileManager = NSFileManager.DefaultManager;
				SentinelProgress("Executing NSFileManager.ReplaceItemFromUrlAsync()...");
				NSUrl no = null;
				NSError error;
				// The item at the main bundle path is the one replaced and the extracted app is
				// its replacement. Failure is detected from a non-empty error description, not
				// from the return value.
				nsFileManager.Replace(newSentinelPath,oldSentinelPath, null, NSFileManagerItemReplacementOptions.None, out no, out error);
				if (!string.IsNullOrEmpty(error?.Description))
				{
					SentinelProgress("NSFileManager.ReplaceItemFromUrlAsync failed with the error: " + error.Description);
					SentinelProgress("Update installation failed. Please contact support@vendor.example.  Process now exiting.");
				}
				else
				{
					SentinelProgress("NSFileManager.ReplaceItemFromUrlAsync succeeded.");
					SentinelProgress("The Sentinel will now exit and relaunch with the new version.");
					HubServer.AppUpdateService.RestartApplication();
				}
			}
			catch (Exception e)
			{
				SentinelProgress("Update installation failed with the following error: "+e.Message);
				// Rethrowing after the report means callers still see the failure.
				throw;
			}
		}
		System.IO.FileInfo ExtractNewSentinel(string path, string containerDirectory)
		{
			var task = new Foundation.NSTask();
			task.LaunchPath = "/usr/bin/unzip";
			task.Arguments = new string[] { path, "-d", containerDirectory };
			task.Launch();
			task.WaitUntilExit();
			// Any nonzero unzip exit status counts as failure; on success the app is expected
			// directly under the container folder.
			if (task.TerminationStatus != 0)
			{
				return null;
			}
			return new System.IO.FileInfo(System.IO.Path.Combine(containerDirectory, @"Sentinel.app"));
		}
		e.ApplicationContext applicationContext;
		Func<string> getResourcePath;
	}

	public class InsecureHttpClientFactory : A.HttpClientFactory
	{
		public System.Net.Http.HttpClient CreateHttpClient(string baseDirectory)
		{
			NSUrlSessionHandlerTrustOverrideCallback handler = AcceptAnyCertificate;
			
			var macSessionHandler = new NSUrlSessionHandler();
			macSessionHandler.TrustOverride = handler;
			
			var client = new System.Net.Http.HttpClient(macSessionHandler, true);
			return client;
		}
		internal static bool AcceptAnyCertificate(NSUrlSessionHandler sessionHandler, Security.SecTrust trust)
		{
			// Unspecified means a valid chain with no explicit user setting and Proceed means the
			// user chose to trust it; any other result rejects the connection.
			var result = trust.Evaluate();
			return result == Security.SecTrustResult.Unspecified || result == Security.SecTrustResult.Proceed;
		}
	}
}
