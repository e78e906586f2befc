/*
 * Reads and writes the saved workspace and its window layout as JSON, and runs the save-as and
 * open commands. Two stored layout shapes are accepted: an array of windows under "IxdaRex",
 * sorted by embedded type name, or a whole object under "ixdarex-mac". Both commands show dialogs,
 * track a LoadingSheet, report errors in a dialog and cancel the sheet's token when they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using App.StringTables;
using AppShell;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxdaRex.Mac;
using TraceWindows;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace HubServer
{
	public static class WorkspaceLayoutStore
	{
		/// <summary>
		/// Built once on first use; Auto writes "$type" only where an object's runtime type differs
		/// from its declared type.
		/// </summary>
		private static Lazy<JsonSerializer> WindowLayoutSerializer = new Lazy<JsonSerializer>(() => {
			var s = JsonSerializer.CreateDefault();
			s.TypeNameHandling = TypeNameHandling.Auto;
			return s;
		});

		public static WindowStatesLayout ReadWindowLayout(this WorkspaceState ws)
		{
			// "IxdaRex" is checked first, so a layout holding both keys is read as an array; a
			// null Layout or neither key gives an empty layout.
			if (ws.Layout?.TryGetValue("IxdaRex", StringComparison.Ordinal, out var _) == true)
				return ReadCurrentStyleFile(ws);

			if (ws.Layout?.TryGetValue("ixdarex-mac", StringComparison.Ordinal, out var _) == true)
				return ((JToken)ws.Layout).ToObject<WindowStatesLayout>();

			return new WindowStatesLayout();
		}

		/// <summary>
		/// Each entry is mapped to its details type, and then the properties of its "Window" object
		/// are populated onto that same instance, so a field present in both takes the Window
		/// value.
		/// </summary>
		private static WindowStatesLayout ReadCurrentStyleFile(this WorkspaceState ws)
		{
			var summaryWindows = new List<SummaryWindowDetails>();
			var traceWindows = new List<TraceWindowDetails>();
			var s = JsonSerializer.CreateDefault();

			var windows = ws.Layout["IxdaRex"] as JArray;
			foreach (JObject t in windows)
			{
				var windowType = (string)t["Window"].Value<string>("$type");
				// A substring match, so a type name containing both "Summary" and "Trace" counts
				// as a summary window.
				if (windowType.Contains("Summary"))
				{
					var deets = ((JToken)t).ToObject<SummaryWindowDetails>();
					var model = t["Window"];
					s.Populate(model.CreateReader(), deets);
					summaryWindows.Add(deets);
				}
				else if (windowType.Contains("Trace"))
				{
					var deets = ((JToken)t).ToObject<TraceWindowDetails>();
					var model = t["Window"];
					s.Populate(model.CreateReader(), deets);
					traceWindows.Add(deets);
				}
				else
				{
					// One unknown entry aborts the whole read, and no earlier entries are
					// returned.
					throw new Exception("unknown type for deserialisation: " + windowType);
				}
			}

			var layout = new WindowStatesLayout()
			{
				SummaryWindows = summaryWindows.ToArray(),
				TraceWindows = traceWindows.ToArray()
			};

			return layout;
		}

		public static JObject ToJObject(this WindowStatesLayout wsLayout)
		{
			return JObject.FromObject(wsLayout, WindowLayoutSerializer.Value);
		}

		/// <summary>
		/// Writes to the same path that LoadWorkspaceForSquad reads from.
		/// </summary>
		public static void SaveWindowLayout(ISquad s, WindowStatesLayout ws)
		{
			JObject layout = ToJObject(ws);
			var workspace = WorkspaceState.Create(s, layout);
			workspace.Save(GetWorkspacePath());
		}

		public static void SaveWorkspace(WorkspaceState ws)
		{
			ws.Save(GetWorkspacePath());
		}

		public static WorkspaceState LoadWorkspaceForSquad(ISquad squad)
		{
			return WorkspaceState.FindForSquad(squad, GetWorkspacePath(), e => ExceptionReporter.Instance.ShowErrorDialog(e));
		}

		public static string GetWorkspacePath()
		{
			return System.IO.Path.Combine(DirectoryLocator.AppLocalDataDirectory, StringCache.LastSavedWorkspaceFilename());
		}

		/// <summary>
		/// async void cannot be awaited, so every failure is caught here and shown as an error
		/// dialog.
		/// </summary>
		public static async void SaveWorkspaceAsync()
		{
			LoadingSheet loadingWindow = null;
			try
			{
				var squad = await AppDelegate.GetPingServer().GetRunningSquadAsync();
				if (squad is null)
				{
					AlertPresenter.ShowAlert(null, StringCache.CachedString902(), LocalizationResources.Strings.DialogOkayButton, NSAlertStyle.Informational);
					return;
				}

				// Trailing dots are removed and characters invalid in paths become underscores, so
				// "Lab A." becomes "Lab A"; a blank name falls back to a default string.
				var squadName = squad.Description.TrimEnd('.');
				if (string.IsNullOrWhiteSpace(squadName))
					squadName = StringCache.CachedString903();
				else
				{
					foreach (var invalidChar in System.IO.Path.GetInvalidPathChars())
						squadName = squadName.Replace(invalidChar, '_');
				}

				var dialog = new AlertRequest(
					StringCache.CachedString904(),
					squadName + StringCache.CachedString905(),
					new[] { StringCache.CachedString906() }
				);
				var result = await dialog.ShowAsync();

				// Adds the suffix when it is missing, ignoring case; trailing dots are dropped
				// before it is appended.
				if (!result.EndsWith(StringCache.CachedString905(), StringComparison.OrdinalIgnoreCase))
					result = result.TrimEnd('.') + StringCache.CachedString905();
				var savedLayout = ToJObject(AppDelegate.BuildWindowStatesLayout());
				loadingWindow = LoadingSheet.Show(true, StringCache.CachedString907() + result);
				// The sheet's token lets the user cancel; an OperationCanceledException raised
				// here is ignored below.
				await LocalSquad.SaveAsNewAsync(AppDelegate.GetPingServer(), squad, savedLayout, result, AppDelegate.LicenseStatus(), loadingWindow.CancelToken.Token);
			}
			catch (OperationCanceledException)
			{
				// Cancelled, don't do anything more.
			}
			catch (Exception ex)
			{
				loadingWindow?.CancelToken.Cancel();
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
			finally
			{
				// Cancels on every exit once the sheet exists, success included.
				if (loadingWindow is not null)
					loadingWindow.CancelToken.Cancel();
			}
		}

		/// <summary>
		/// A given path skips the file picker, but the Yes/No/Cancel alert is shown either way, and
		/// its answer is passed to the reader as a flag.
		/// </summary>
		public static async void OpenWorkspaceAsync(string filePath = null)
		{
			LoadingSheet loadingWindow = null;
			try
			{
				OpenedWorkspace openedSquad = null;
				var dialog = new UserFileDialog(
					new[] { StringCache.CachedString906(), StringCache.CachedString909() },
					StringCache.CachedString910(),
					false,
					true,
					null
				);
				if (string.IsNullOrEmpty(filePath))
					filePath = await dialog.ShowAsync();

				var options = AlertPresenter.ShowAlert<bool?>(
					StringCache.CachedString911(),
					StringCache.CachedString912(),
					NSAlertStyle.Informational,
					new[] {
						ActionButton<bool?>.Create(StringCache.OptionNo(), false),
						ActionButton<bool?>.Create(StringCache.OptionCancel(), null),
						ActionButton<bool?>.Create(StringCache.OptionYes(), true)
					}
				);
				// Cancel maps to null and ends the command before any sheet appears.
				if (!options.HasValue)
					return;

				loadingWindow = LoadingSheet.Show(false, StringCache.CachedString913() + filePath);
				try
				{
					openedSquad = await SquadFileReader.OpenAsync(AppDelegate.GetPingServer(), filePath, options.Value, e => ExceptionReporter.Instance.ShowErrorDialog(e));
				}
				catch (SquadFileNotSupportedException)
				{
					loadingWindow.CancelToken.Cancel();
					var alert = new NSAlert();
					alert.MessageText = StringCache.CachedString914();
					alert.InformativeText = StringCache.CachedString915();
					alert.AddButton(StringCache.LinkButtonTitle());
					alert.Buttons[0].Activated += (sender, args) => {
						alert.Window.Close();
						Process.Start(StringCache.CachedString908());
					};
					alert.RunSheetModal(AppDelegate.FindPingWindow().Window);
					return;
				}

				// Cancelling the sheet is passed on to the reader only while loading is still in
				// progress.
				loadingWindow.CancelToken.Token.Register(() => {
					if (!openedSquad.Progress.Value.IsCompleted)
						openedSquad.Events.Cancellation.Cancel();
				});
				openedSquad.Events.Add(new ProgressChangedHandler(args => loadingWindow.ProgressPercent = args.ProgressPercent));
				openedSquad.Events.Add(new TitleChangedHandler(title => loadingWindow.Title = title));
				var loaded = await openedSquad.Progress.Value;

				// The loaded state is saved as the current workspace before RunAsync is awaited,
				// and windows are reopened only after that.
				SaveWorkspace(loaded.State);
				await AppDelegate.RunAsync(true);
				if (loaded.Layout is null)
					return;

				// Only windows saved as visible are reopened; a window that fails to open is
				// skipped, and for the others each saved host is added back in order.
				foreach (var trace in loaded.Layout.TraceWindows)
				{
					if (!trace.IsVisible) { continue; }
					var window = await AppDelegate.OpenTraceWindowAsync(trace.SessionID, null, true);
					if (window is null) { continue; }
					foreach (var host in trace.TimeGraphHostIDs)
						await window.AddTimeGraphHostAsync(host);
				}
				// Summary windows are restored only in pro mode, while the trace windows above are
				// restored regardless.
				if (!AppDelegate.LicenseStatus().IsProMode())
					return;
				foreach (var summary in loaded.Layout.SummaryWindows)
				{
					if (!summary.IsVisible) { continue; }
					var window = await AppDelegate.OpenSummaryWindowAsync(summary.SummaryUniqueID, null);
					if (window is null) { continue; }
					foreach (var host in summary.Items)
						await window.ViewModel.AddHostAsync(host.SessionID, host.HostID);
				}
			}
			catch (OperationCanceledException)
			{
				// Cancelled, don't do anything more.
			}
			catch (Exception ex)
			{
				loadingWindow?.CancelToken.Cancel();
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
			finally
			{
				if (loadingWindow is not null)
					loadingWindow.CancelToken.Cancel();
			}
		}
	}
}
