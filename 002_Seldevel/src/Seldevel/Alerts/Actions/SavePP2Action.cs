/*
 * Alert action that writes a window of recently collected data, fetched as bytes from the ping
 * server, to a timestamped file under PP2Path. When the alert fires on a trace that is already
 * complete, the file is written at once. Otherwise the trace number is remembered, and the file is
 * written later, when the collector raises its trace-complete event for that number. The event
 * handler is attached in PerformStartAsync and detached in PerformStopAsync, so deferred saves
 * happen only between those two calls. The save path also serves PerformTestAlertAsync, which
 * writes a real file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using ISettingsValidatable = Seldevel.Common.ISettingsValidatable;
using Seldevel.Alerts;
using App.Strings;
using Collector;
using Events;
using Events2;

namespace Seldevel.Alerts.Actions
{ 
	[Obfuscation(ApplyToMembers = true)]
	public class SavePP2Action : AlertAction
	{
		public override string TypeID => "SavePP2Action";
		public override string TypeName => "Save PP2";
		
		private string _ppPath;
		private string _defaultFileName;
		private double _secondsToSave;
		
		/// <summary>
		/// Trace numbers whose alert fired before the trace completed. Both PerformActionAsync and
		/// the event handler touch it, so every access locks on the list itself.
		/// </summary>
		private List<long> _triggeredSampleSets = new List<long>();

		[Setting]
		public string PP2Path
		{
			get => _ppPath;
			set => _ppPath = value;
		}
        
		[Setting("{{Host.PreferredName}}", private_: true)]
		public string DefaultPP2FileName
		{
			get => _defaultFileName;
			set => _defaultFileName = value;
		}
		
		/// <summary>
		/// Length of the window that is saved, counted back from the newest data. It is clipped to
		/// the oldest data available (see createAndWriteToFile).
		/// </summary>
		[Setting(300, private_: true)]
		public double SecondsToSave
		{
			get => _secondsToSave;
			set => _secondsToSave = value;
		}

		/// <summary>
		/// Only a CollectorService raises trace-complete events. With any other collector, a trace
		/// recorded while still incomplete is never saved.
		/// </summary>
		protected override Task PerformStartAsync()
		{
			if (Collector is CollectorService hardwareCollector)
			{
				hardwareCollector.TraceCompleteEventAsync += new TraceCompleteHandler(HardCollector_TraceCompleteEventAsync);
			}
			
			return Task.CompletedTask;
		}

		protected override Task PerformStopAsync()
		{
			if (Collector is CollectorService hardwareCollector)
			{
				// A new delegate instance still detaches the handler, because delegate removal
				// matches on target and method.
				hardwareCollector.TraceCompleteEventAsync -= new TraceCompleteHandler(HardCollector_TraceCompleteEventAsync);
			}
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds prefix + primary host's preferred name + "_" + local time to the second, joins it
		/// to PP2Path, renders templates, makes the result a valid file path and creates its
		/// directory. It assumes Collector is a CollectorService. Two calls within the same second
		/// yield the same name.
		/// </summary>
		private async Task<string> GetTemplatedFilePathAsync(AlertTemplateDataSource dataSource)
		{
			string filePath, fileName;
			var hardwareCollector = Collector as CollectorService;
			hardwareCollector.GetTargetHost();
			fileName = StringTable.GetPP2FileNamePrefix() + hardwareCollector.PrimaryHost().PreferredName + "_" + Clock.Now.ToString("yyyy-MM-dd_HH-mm-ss");
			var path = Path.Combine(PP2Path, fileName);
			var renderedPath = await RenderTemplateFilePathAsync(path, dataSource);
			filePath = A.PathFormatter.MakeValidFilePath(renderedPath);
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            return filePath;
        }
		
		/// <summary>
		/// Fails with a localized error unless the collector is a CollectorService. It then writes
		/// an actual file and returns JSON giving the final file path and the format "Trace".
		/// </summary>
		public override async Task<string> PerformTestAlertAsync()
		{
			var jobj = new JObject();
			
			if (!(Collector is CollectorService hardwareCollector))
			{
				throw new Exception(LocalizationResources.Action.CollectorNotFoundOrNotHardware);
			}
			
			AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
			string fileName = await GetTemplatedFilePathAsync(dataSource);
			jobj["Path"] = PP2Path;
			await createAndWriteToFile(fileName);
			// Replaces the PP2Path value set above, so only the rendered file path is returned.
			jobj["Path"] = fileName;
			jobj["Format"] = "Trace";
			return jobj.ToString();
		}

		/// <summary>
		/// Saves now for a completed trace, or defers the save to
		/// HardCollector_TraceCompleteEventAsync. Both branches then render a fresh path for the
		/// result description.
		/// </summary>
		public override async Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
            if (traceEventArgs.TraceComplete)
            {
                await SavePP2EntryAsync(traceEventArgs);
            }
            else
            {
                lock (_triggeredSampleSets)
                {
                    // Remove-then-Add keeps each trace number in the list at most once.
                    _triggeredSampleSets.Remove(traceEventArgs.TraceNumber);
                    _triggeredSampleSets.Add(traceEventArgs.TraceNumber);
                }
            }

            AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
            var templatedFileName = await GetTemplatedFilePathAsync(dataSource);
            LastPerformResultDescription = $"{LocalizationResources.Action.SaveToFile}{templatedFileName}";
        }

		/// <summary>
		/// Saves only for traces recorded by PerformActionAsync. Removing the number inside the
		/// lock means each recorded trace is saved at most once.
		/// </summary>
		private async Task HardCollector_TraceCompleteEventAsync(ITraceEventArgs traceEventArgs)
		{
			lock (_triggeredSampleSets)
			{
				if (!_triggeredSampleSets.Remove(traceEventArgs.TraceNumber))
				{
					return;
				}
			}

			await SavePP2EntryAsync(traceEventArgs);
		}

		private async Task SavePP2EntryAsync(ITraceEventArgs traceEventArgs)
		{
            AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
			string path = await GetTemplatedFilePathAsync(dataSource);

            try
            {
				await createAndWriteToFile(path);
			}
            catch (Exception e)
            {
                // Rethrows with the original message, or a string-table fallback when it is null,
                // and keeps the original exception as the inner one.
                throw new Exception( e.Message ?? StringTable.GetString10(), e);
            }
        }

		/// <summary>
		/// Returns without creating a file when AlertSystem is not the concrete AlertSystem type.
		/// </summary>
		private async Task createAndWriteToFile(string path)
		{
			if (!(AlertSystem is AlertSystem alertSystem))
			{
				return;
			}
			
			// File.Create truncates any existing file at the same path.
			using (var fileStream = File.Create(path))
			{
				DateTime minimumTimestamp = (await Collector.GetDataTemporalsAsync()).Start;
				DateTime end = (await Collector.GetDataTemporalsAsync()).End;
				// Takes the later of the data start and end minus SecondsToSave. For data from
				// 10:00:00 to 10:02:00 with 300 seconds, end minus 300 s is 09:57:00, which is
				// earlier, so start is 10:00:00.
				DateTime start = minimumTimestamp > end - TimeSpan.FromSeconds(SecondsToSave)
					? minimumTimestamp
					: end - TimeSpan.FromSeconds(SecondsToSave);

                // The current license's effective mode is passed to the server together with the
                // collector id and time window.
                byte[] sampleSetBytes = await alertSystem.PingServer.SavePP2Async(
                    Collector.CollectorID,
                    start,
                    end,
                    10000,
                    alertSystem.LicenseService.GetCurrent().EffectiveMode);

				fileStream.Write(sampleSetBytes, 0, sampleSetBytes.Length);
				fileStream.Flush();
			}
		}
	}
}
