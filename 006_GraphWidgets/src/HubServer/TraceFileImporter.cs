using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using AppKit;

using AppShell;
using IxdaRex.Mac;
using Seldevel.Controller;
using Seldevel.Model;

namespace HubServer
{
	/// <summary>
	/// Imports a trace file (.pp2) into a new collector of the ping server, with a cancelable progress sheet on
	/// the window. The trace window the file goes into is told its session came from the file
	/// (<see cref="Sessions.TraceSession.OnLoadedFromFile"/>), so it shows the file and reloads rather than traces.
	/// A damaged file throws <see cref="Seldevel.ImportExport.CrcValidationFailedException"/>; Cancel throws
	/// <see cref="OperationCanceledException"/>.
	/// </summary>
	public static class TraceFileImporter
	{
		public static async Task<ICollector> ImportAsync(NSWindow window, string path)
		{
			IPingServer server = AppDelegate.GetPingServer();
			LoadingSheet sheet = LoadingSheet.Show(true, Path.GetFileName(path), window);
			CancellationToken token = sheet.CancelToken.Token;
			try
			{
				IProgressInfo progressInfo = server.CreateProgressInfo();
				progressInfo.ProgressChanged += args => NSApplication.SharedApplication.BeginInvokeOnMainThread(() => sheet.ProgressPercent = args.ProgressPercent);

				byte[] data = await File.ReadAllBytesAsync(path, token);
				string collectorId = await server.LoadPP2Async(data, progressInfo.LoaderID, -1, false, null, Path.GetFileNameWithoutExtension(path), false, 0L, token);
				token.ThrowIfCancellationRequested();
				ICollector collector = await server.GetCollectorByIDAsync(collectorId);

				if (window?.WindowController is GraphWidgets.TraceWindowController traceWindow && traceWindow.ViewModel != null)
				{
					traceWindow.ViewModel.OnLoadedFromFile(path);
				}
				return collector;
			}
			finally
			{
				if (!sheet.CancelToken.IsCancellationRequested)
				{
					sheet.CancelToken.Cancel();
				}
			}
		}
	}
}
