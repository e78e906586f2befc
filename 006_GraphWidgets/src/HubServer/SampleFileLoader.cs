/*
 * Reads a sample file and loads it into a collector while a sheet shows progress and offers a
 * cancel button. The sheet's response and the load task race each other. If the sheet finishes
 * first, the load's token is cancelled and OperationCanceledException is thrown. Otherwise the
 * sheet is closed and the returned collector id is resolved to a collector.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using Foundation;

using AppShell;
using LocalizationResources;
using Seldevel.Controller;
using Seldevel.Model;

namespace HubServer
{
	public static class SampleFileLoader
	{
		public static async Task<ICollector> LoadCollectorAsync(NSWindow window, string path)
		{
			var sheetResponse = new TaskCompletionSource<nint>();
			Task<nint> sheetTask = sheetResponse.Task;
			var progressView = new LoadProgressView();

			NSAlert alert = NSAlert.WithMessage(AppDelegate.a(), Strings.PP2FileLoadingCancelButton, null, null, Strings.PPSampleFileLoading);
			alert.AccessoryView = progressView;
			alert.ShowsSuppressionButton = false;
			alert.AlertStyle = NSAlertStyle.Informational;
			// TrySetResult ignores a second completion, so a repeated sheet response cannot throw.
			alert.BeginSheetForResponse(window, response => sheetResponse.TrySetResult(response));

			var cancellation = new CancellationTokenSource();
			IProgressInfo progressInfo = AppDelegate.B().CreateProgressInfo();
			// Percent updates from the loader are forwarded to the progress view in the sheet.
			progressInfo.ProgressChanged += args => progressView.A(args.ProgressPercent);

			// The whole file is read before the race begins, so pressing cancel during the read
			// only takes effect once reading ends.
			byte[] data = await File.ReadAllBytesAsync(path, cancellation.Token);
			Task<string> loadTask = AppDelegate.B().LoadPPSampleAsync(data, progressInfo.LoaderID, cancellation.Token);

			Task finished = await Task.WhenAny(sheetTask, loadTask);
			if (finished == sheetTask)
			{
				cancellation.Cancel();
				throw new OperationCanceledException();
			}

			// The sheet is ended only when the load wins; on cancel, the sheet has already
			// returned its response.
			window.EndSheet(alert.Window);

			string collectorId = await loadTask;
			return await AppDelegate.B().GetCollectorByIDAsync(collectorId);
		}
	}
}
