/*
 * Opens and focuses summary windows, exports a trace window's image to a file or the clipboard,
 * and deletes or creates sentinels before reconnecting. Summary windows are either reused when one
 * is already visible or built from a summary returned by B(). New windows are registered in F()
 * and removed through RemoveWindow when they close. Two nested context classes hold a summary name
 * or a file path for work that runs later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Seldevel.Model;
using Seldevel.ViewModel;
using LocalizationResources;
using App.StringTables;
using HubServer;
using TraceWindows;
using GraphWidgets;
using a;

namespace AppShell
{
	public partial class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Brings the first visible window from G() to the front and returns it. Otherwise it asks
		/// B() for the all-targets summary and opens a window by that summary's name, returning
		/// null when no summary or name comes back.
		/// </summary>
		internal static async Task<ISummaryWindow> CreateSummaryWindowAsync()
		{
			var summaryWindowController = G().FirstOrDefault(window => window.Window.IsVisible);
			if (!(summaryWindowController is null))
			{
				summaryWindowController.Window.MakeKeyAndOrderFront(A());
				return summaryWindowController;
			}

			string name = null;
			var summary = await B().GetAllTargetsSummaryAsync();
			if (!(summary is null)) name = summary.Name;
			if (!(name is null)) return await OpenSummaryWindowAsync(name, null);
			return null;
		}
		/// <summary>
		/// Only awaits CreateSummaryWindowAsync and passes its result through.
		/// </summary>
		private static async Task<ISummaryWindow> CreateDefaultSummaryWindowAsync()
		{
			var result = await CreateSummaryWindowAsync();
			return result;
		}
		/// <summary>
		/// Returns null unless D().IsProMode() is true. It uses the given summary first, then a new
		/// one named summaryName, then an auto-named new one.
		/// </summary>
		internal static async Task<ISummaryWindow> ShowSummaryAsync(ISummary summary, string summaryName)
		{
			if (!D().IsProMode())
				return null;
			ISummary result;
			if (!(summary is null))
				result = summary;
			else if (!(summaryName is null))
				result = await B().CreateNewSummaryAsync(summaryName);
			else
				result = await B().CreateNewSummaryAutoNamedAsync();
			// The selected summary text is read before the new window is built and is later handed
			// to that window's control panel.
			var defaultName = GetSelectedSummaryText();
			var img = new ISummaryWindow(result);
			await ((GraphViewModel)img.ViewModel).ApplyIntervalAsync(h().DefaultTraceInterval);
			img.Window.Delegate.B(new Action(SaveWindowStateSafely));
			PositionWindowCascade(img.Window);
			img.GetControlPanel().E().A(defaultName);
			img.Window.MakeKeyAndOrderFront(A());
			img.AddClosed(new Action<TraceWindowController2>(RemoveWindow));
			F().Add(img);
			return img;

		}
		/// <summary>
		/// Because this is async void, all failures are handled here: cancellation is dropped
		/// silently and other exceptions are reported against the window. With saveToFile false,
		/// the PNG is rendered into memory and placed on the general pasteboard.
		/// </summary>
		private static async void ActivateWindow(TraceWindowController2 window, bool saveToFile)
		{
			if (window is null)
				return;
			try
			{
				Stream Ad;
				if (saveToFile)
				{
					var filePath = await new AlertRequest(LocalizationResources.Strings.ImageExportDialogTitle, window.GetTitle(), new string[] { StringCache.fA() }).a();
					Ad = File.Open(filePath, FileMode.Create);
				}
				else
					Ad = new MemoryStream();
				await TraceImageExporter.ExportPngAsync(window, Ad);
				await Ad.FlushAsync();
				if (!saveToFile)
				{
					// The cast holds because the branch without a file always creates a
					// MemoryStream.
					var af = NSData.FromArray((Ad as MemoryStream).ToArray());
					var ag = new NSImage(af);
					// Clearing first leaves only this image on the pasteboard.
					NSPasteboard.GeneralPasteboard.ClearContents();
					NSPasteboard.GeneralPasteboard.WriteObjects(new INSPasteboardWriting[] { ag });
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Instance.ShowException(ex, false, window.Window, null, null);
			}
		}
		/// <summary>
		/// Reconnecting starts only after the sentinel has been created.
		/// </summary>
		private async Task CreateSentinelAsync(string sentinelName)
		{
			await B().CreateSentinel(sentinelName);
			await ReconnectAsync();
		}
		/// <summary>
		/// Fetches the sentinel list and then, only if the alert is confirmed, deletes the first
		/// sentinel whose name matches sentinelName exactly. It then reconnects.
		/// </summary>
		private async Task ConnectToServerAsync(string sentinelName)
		{
			var sentinels = await B().GetSentinels();
			if (AlertPresenter.A(StringCache.fa(), string.Concat(StringCache.fB(), sentinelName, StringCache.bd())))
			{
				var sentinel = sentinels.FirstOrDefault(z => z.Name.Equals(sentinelName));
				await B().DeleteSentinel(sentinel.UniqueID, false);
				await ReconnectAsync();
			}
		}

		/// <summary>
		/// Carries a summary name for a deferred open. If the open fails, IsOpen is cleared and an
		/// error dialog is shown.
		/// </summary>
		private sealed class ReopenContext
		{
			public bool IsOpen;
			public string SummaryName;

			internal async void OpenSummaryAsync()
			{
				try
				{
					await OpenSummaryWindowAsync(SummaryName, null);
				}
				catch (Exception ex)
				{
					IsOpen = false;
					ExceptionReporter.Instance.ShowErrorDialog(ex);
				}
			}
		}

		private sealed class OpenFileContext
		{
			public AppDelegate Owner;
			public string Path;
			public Action Callback;

			internal void InvokeCallback(Task<object> task)
			{
				// The callback is created on first use and reused after that. The task argument is
				// never read.
				Owner.BeginInvokeOnMainThread(Callback ?? (Callback = new Action(ProcessPathAsync)));
			}

			internal async void ProcessPathAsync()
			{
				try
				{
					// The path is checked against three markers in order, and the first match
					// wins. A path with none of them does nothing.
					if (Path.Contains(StringCache.cl()))
					{
						var window = await CreateTraceWindowAsync();
						if (!(window is null))
							await window.ShowFreeWareBanner(Path);
					}
					else if (Path.Contains(StringCache.CachedString957()))
					{
						var window = await CreateTraceWindowAsync();
						if (!(window is null))
							await window.ImportTraceFromPathAsync(Path);
					}
					else if (Path.Contains(StringCache.CachedString905()))
						WorkspaceLayoutStore.OpenWorkspaceAsync(Path);
				}
				catch (Exception ex)
				{
					ExceptionReporter.Instance.ShowErrorDialog(ex);
				}
			}
		}
	}
}
