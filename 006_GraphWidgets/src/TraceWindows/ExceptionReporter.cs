/*
 * Collects unhandled and unobserved exceptions, packages each into an exception bundle, and then
 * logs it, hands it to a separate copy of the executable, or queues it for a user-facing prompt. A
 * single lazily created instance registers the runtime and interop exception hooks in its
 * constructor. StartProcessing must run before ShowBundle can enqueue anything, because the queue
 * exists only after that call. One long-running task drains the queue in order, and for each item
 * ProcessItemAsync runs a confirmation prompt on the main thread and waits for it before taking
 * the next item. A second region converts exceptions to and from JSON for remoting.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using A;
using App.StringTables;
using AppKit;
using AppShell;
using C;
using Callbacks;
using Foundation;
using GraphWidgets;
using HubServer;
using NLog;
using Remoting;
using Seldevel.ExceptionManagement;

namespace TraceWindows
{
	public class ExceptionReporter
	{
		/// <summary>
		/// Combined with the directory from DirectoryLocator.E() to form LogDirectory. The
		/// constructor reads LogDirectory once, so changing this static value only affects a
		/// ReportClient built afterwards.
		/// </summary>
		public static string LogFileName = StringCache.CK();

		/// <summary>
		/// Created only by StartProcessing. While it is null, ShowBundle drops items instead of
		/// queuing them.
		/// </summary>
		private BlockingCollection<ReportQueueItem> queue;

		public string LogDirectory
		{
			get
			{
				return Path.Combine(DirectoryLocator.E(), LogFileName);
			}
		}

		/// <summary>
		/// Single-slot semaphore that lets only one report process for a frozen-UI error run at a
		/// time. ReportException takes the slot and the launch task gives it back.
		/// </summary>
		private static SemaphoreSlim reportGate = new SemaphoreSlim(1);

		public static SemaphoreSlim ReportGate
		{
			get
			{
				return reportGate;
			}
			set
			{
				reportGate = value;
			}
		}

		private ReportClient reporter;

		public ReportClient Reporter
		{
			get
			{
				return reporter;
			}
			private set
			{
				reporter = value;
			}
		}

		private Task processingTask;

		/// <summary>
		/// Lazy construction runs once per process by default, so the hooks registered in the
		/// constructor are attached once.
		/// </summary>
		private static Lazy<ExceptionReporter> lazyInstance = new Lazy<ExceptionReporter>(() => new ExceptionReporter());

		/// <summary>
		/// Wraps a failure that happened while presenting a report, so ShowBundle can recognise a
		/// bundle built from it and not open a dialog about a failed dialog.
		/// </summary>
		private class ReporterFailure : Exception
		{
			public ReporterFailure(Exception inner) : base(StringCache.gk(), inner)
			{
			}
		}

		public static ExceptionReporter Instance
		{
			get
			{
				return lazyInstance.Value;
			}
		}

		/// <summary>
		/// Reading Instance forces the lazy constructor to run, which registers the exception
		/// hooks.
		/// </summary>
		public static void EnsureInitialized()
		{
			if (ExceptionReporter.Instance == null)
			{
				throw new Exception(StringCache.CE());
			}
		}

		#region EXCEPTION_MARSHALLING_MANAGEMENT

		private void RegisterMarshalHandlers()
		{
			// Both handlers print the old and new mode and then override the runtime's choice. A
			// managed exception crossing into native code is rethrown as an Objective-C exception,
			// and a native exception crossing into managed code is rethrown as a managed one.
			global::ObjCRuntime.Runtime.MarshalManagedException += (object sender, global::ObjCRuntime.MarshalManagedExceptionEventArgs args) =>
			{
				Console.WriteLine(StringCache.gL());
				Console.WriteLine(StringCache.gl() + args.Exception?.ToString());
				Console.WriteLine(StringCache.gM() + args.ExceptionMode.ToString());
				args.ExceptionMode = global::ObjCRuntime.MarshalManagedExceptionMode.ThrowObjectiveCException;
				Console.WriteLine(StringCache.gm() + args.ExceptionMode.ToString());
			};
			global::ObjCRuntime.Runtime.MarshalObjectiveCException += (object sender, global::ObjCRuntime.MarshalObjectiveCExceptionEventArgs args) =>
			{
				Console.WriteLine(StringCache.gN());
				Console.WriteLine(StringCache.gl() + args.Exception?.ToString());
				Console.WriteLine(StringCache.gM() + args.ExceptionMode.ToString());
				args.ExceptionMode = global::ObjCRuntime.MarshalObjectiveCExceptionMode.ThrowManagedException;
				Console.WriteLine(StringCache.gm() + args.ExceptionMode.ToString());
			};
		}

		/// <summary>
		/// Call this only once: a second call throws because processingTask is already set.
		/// </summary>
		public void StartProcessing()
		{
			if (processingTask != null)
			{
				throw new Exception(StringCache.Ce());
			}

			queue = new BlockingCollection<ReportQueueItem>();
			// LongRunning asks for a dedicated thread, because the loop blocks on the queue for as
			// long as it runs.
			processingTask = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
		}

		private void ProcessQueue()
		{
			// Blocks until an item arrives and ends only when the collection is marked complete
			// for adding. Items run strictly one at a time because Wait blocks until the prompt
			// flow has finished.
			foreach (var item in queue.GetConsumingEnumerable())
			{
				ProcessItemAsync(item).Wait();
				// The caller's completion source, if any, is signalled only after that item's
				// prompt flow has completed.
				item.B()?.SetResult(true);
			}
		}

		/// <summary>
		/// The ReportClient is created before the global handlers are attached, so a handler that
		/// reaches ReportException or ShowBundle finds Reporter already set.
		/// </summary>
		private ExceptionReporter()
		{
			RegisterMarshalHandlers();

			Reporter = new ReportClient(LogDirectory, new ReportSink(ErrorSource.A));

			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}

		private void OnEvent(object sender, EventArgs args)
		{
			Console.WriteLine(StringCache.CF() + args.ToString());
		}

		private void OnOtherEvent(object sender, EventArgs args)
		{
			Console.WriteLine(StringCache.Cf() + args.ToString());
		}

		private void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs args)
		{
			Console.WriteLine(StringCache.CG());
			Console.WriteLine(args.Exception.ToString());
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			// Diagnostic output sits in an empty catch so that a failing logger cannot replace the
			// exception being handled.
			try {
				if (global::c.DiagnosticsLog.A() && global::c.DiagnosticsLog.a(StringCache.Cg())) {
					Console.WriteLine(string.Format(StringCache.CH(), StringCache.Ch(), args?.ExceptionObject));
				}
			} catch {
			}
			// ExceptionObject is typed as object and may not be an Exception. Such a value is
			// wrapped using its ToString text, or a null message if it is null.
			Exception error = args.ExceptionObject as Exception;
			if (error == null)
			{
				error = new Exception(args.ExceptionObject?.ToString());
			}

			// A terminating exception takes the out-of-process crash path, since this process is
			// ending. Otherwise the normal dialog path is used.
			if (args.IsTerminating)
			{
				ReportException(new IxdaRex.Mac.Models.AppCrashedException(error));
			}
			else {
				ShowErrorDialog(error);
			}
		}

		private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
		{
			// Marking the exception observed first stops the runtime from escalating it, even when
			// the filters below return early.
			args.SetObserved();

			Exception error = args.Exception;
			// Unwraps nested AggregateExceptions down to the first inner exception. For example,
			// an Aggregate holding an Aggregate holding a SocketException ends at the
			// SocketException, which is then ignored.
			while (error is AggregateException)
			{
				error = ((error as AggregateException).InnerException);
			}

			// Cancellation, disposal, socket errors and cancelled web requests are dropped without
			// a dialog.
			if (error is OperationCanceledException)
			{
				return;
			}

			if (error is ObjectDisposedException)
			{
				return;
			}

			if (error is SocketException)
			{
				return;
			}

			var webError = error as WebException;
			if (webError != null)
			{
				if (webError.Status == WebExceptionStatus.RequestCanceled)
				{
					return;
				}
			}

			try
			{
				if (global::c.DiagnosticsLog.A() && global::c.DiagnosticsLog.a(StringCache.Cg()))
				{
					Console.WriteLine(string.Format(StringCache.CH(), StringCache.CI(), error));
				}
			}
			catch
			{

			}

			ShowErrorDialog(error);
		}

		/// <summary>
		/// Builds a full bundle that includes the stack traces of all threads and logs it through
		/// SendBundle. It then writes the bundle as indented JSON to a temp file and starts another
		/// copy of the app's executable with two arguments, the second carrying that file path.
		/// </summary>
		public void ReportException(Exception error)
		{
			var bundlePath = default(string);

			var bundle = CreateBundle(error);

			ExceptionBundleExtensions.WithSystemState(bundle);

			ExceptionBundleExtensions.WithThreadStackTraces(bundle);

			SendBundle(bundle);

			var json = Newtonsoft.Json.JsonConvert.SerializeObject(bundle, Newtonsoft.Json.Formatting.Indented);

			bundlePath = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(bundlePath, json);

			var executablePath = NSBundle.MainBundle.ExecutablePath;

			var shouldLaunch = true;
			// Frozen-UI errors take the single slot when it is free. When the slot is already
			// taken, no new process is started. Other error types launch without taking the slot.
			if (error is UIFrozenException)
			{
				if (ReportGate.CurrentCount > 0)
				{
					ReportGate.Wait();
				}
				else
				{
					shouldLaunch = false;
				}
			}

			if (shouldLaunch)
			{
				// The launch runs off the calling thread, so the caller returns while the child
				// process runs. The finally releases the slot after the child exits or fails to
				// start, and the guard keeps the count from rising above one.
				Task.Run(() => {
					try
					{
						NSTask.LaunchFromPath(executablePath, new string[] { StringCache.go(), StringCache.L() + bundlePath }).WaitUntilExit();
					}
					finally
					{
						if (ExceptionReporter.ReportGate.CurrentCount < 1)
						{
							ExceptionReporter.ReportGate.Release();
						}
					}
				});
			}

			return;
		}

		/// <summary>
		/// Only logs the bundle. Errors from the diagnostics block or the report client are written
		/// to the console or ignored, so this method does not throw to its caller.
		/// </summary>
		public void SendBundle(ExceptionBundle bundle)
		{
			#region DEBUG_PRINT_BUNDLE

			try {
				if (global::c.DiagnosticsLog.A() && global::c.DiagnosticsLog.a(StringCache.Cg())) {
					Console.WriteLine(StringCache.Ci() + string.Join(Environment.NewLine, bundle.OriginalExceptionStackTraces));
				}
			} catch {
			}

			#endregion

			#region LOG_EXCEPTION

			try
			{
				Reporter.a(bundle);
			}
			catch (Exception logError) {
				Console.WriteLine(StringCache.CJ() + logError);
			}

			#endregion
		}

		/// <summary>
		/// Logs a bundle with system state but without other threads' stack traces, and starts no
		/// process or dialog. Cancellation is ignored.
		/// </summary>
		public void ReportSilently(Exception error)
		{
			if (error is OperationCanceledException)
			{
				return;
			}

			var bundle = CreateBundle(error);

			ExceptionBundleExtensions.WithSystemState(bundle);

			SendBundle(bundle);
		}

		/// <summary>
		/// When BundleExceptionWrapper.A returns a wrapper for the error, the bundle it carries
		/// becomes the main bundle. A second bundle built from the local exception, with system
		/// state, is then attached as ClientBoundaryExceptionBundle. Otherwise a fresh bundle is
		/// built from the error.
		/// </summary>
		public static ExceptionBundle CreateBundle(Exception error)
		{
			var bundle = default(ExceptionBundle);

			var wrapper = BundleExceptionWrapper.A(error);
			if (wrapper != null)
			{
				bundle = wrapper.A();

				bundle.ClientBoundaryExceptionBundle = ExceptionBundleExtensions.WithSystemState(new ExceptionBundle(error));
			}
			else
			{
				bundle = new ExceptionBundle(error);

				ExceptionBundleExtensions.WithSystemState(bundle);
			}

			return bundle;
		}

		/// <summary>
		/// Logs the bundle at once on the calling thread. Unless service mode is on or silent is
		/// set, it then switches to the main thread to take a screenshot, attach the master data
		/// file and enqueue the item. The completion source is set only when a queued item
		/// finishes; if nothing is queued, this method never sets it.
		/// </summary>
		public void ShowBundle(ExceptionBundle bundle, bool silent = false, NSWindow window = null, TaskCompletionSource<bool> completion = null, int? processId = null)
		{
			#region DEBUG_PRINT_BUNDLE

			try {
				if (global::c.DiagnosticsLog.A() && global::c.DiagnosticsLog.a(StringCache.Cg())) {
					Console.WriteLine(StringCache.Ci() + string.Join(Environment.NewLine, bundle.OriginalExceptionStackTraces));
				}
			} catch {
			}

			#endregion

			if (bundle.SystemState != null)
			{
				var stateCount = bundle.SystemState.Count;
			}

			#region LOG_EXCEPTION

			try
			{
				Reporter.A(bundle);
			}
			catch (Exception logError) {
				Console.WriteLine(StringCache.CJ() + logError);
			}

			#endregion

			if (IxdaRex.Mac.CommandLineOptions.Instance.ServiceMode || silent)
			{
				return;
			}

			if (AppDelegate.A() != null)
			{
				AppDelegate.A().BeginInvokeOnMainThread(() =>
				{
					try
					{
						// Recorded before the fallback below and stored in the item apart from the
						// window, so a window the caller supplied can be told apart from one
						// picked here.
						var hasWindow = window != null;

						if (window == null && AppDelegate.F().Count > 0)
						{
							// Falls back to the controller whose window is the key window, or else
							// the last controller in the list.
							var controller = AppDelegate.F().FirstOrDefault(candidate => candidate.Window.IsKeyWindow) ?? AppDelegate.F().LastOrDefault();
							if (controller != null)
							{
								window = controller.Window;
							}
						}

						if (window != null)
						{
							try
							{
								bundle.Screenshot = GQ.A(window);
							}
							catch (Exception screenshotError)
							{
								Console.WriteLine(StringCache.gP() + screenshotError);
							}
						}

						// Blocks the main thread until the master data file is attached, so the
						// item is queued only once that attachment has finished.
						Task.Run(async () =>
						{
							await ExceptionBundleExtensions.WithMasterDataFile(bundle);
						}).GetAwaiter().GetResult();

						// Reads the queue into a local; if StartProcessing has not run, the item
						// is dropped instead of throwing.
						var pending = queue;
						if (pending == null)
						{
							return;
						}

						var item = new ReportQueueItem();
						item.A(bundle);
						item.A(window);
						item.A(hasWindow);
						item.A(completion);
						item.A(processId);
						pending.TryAdd(item);
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception failure)
					{
						// A failure while reporting a ReporterFailure is not shown again, which
						// prevents an endless chain of failing dialogs.
						if (!bundle.IsExceptionType<ReporterFailure>())
						{
							ShowErrorDialog(new ReporterFailure(failure));
						}
					}
				});
			}
		}

		/// <summary>
		/// Null errors and cancellations are ignored, so callers can pass any caught exception.
		/// </summary>
		public void ShowException(Exception error, bool silent = false, NSWindow window = null, TaskCompletionSource<bool> completion = null, int? processId = null)
		{
			if (error == null || error is OperationCanceledException)
			{
				return;
			}

			var bundle = CreateBundle(error);

			ShowBundle(bundle, silent, window, completion, processId);
		}

		public void ShowErrorDialog(Exception error)
		{
			ShowException(error, false, null, null, null);
		}

		/// <summary>
		/// Skips both the queue and the log: it builds a bundle and runs the prompt flow directly,
		/// finishing when that flow finishes.
		/// </summary>
		public static async Task ReportExceptionAsync(Exception error)
		{
			if (error is OperationCanceledException)
			{
				return;
			}

			var bundle = CreateBundle(error);

			var item = new ReportQueueItem();

			item.A(bundle);

			await ExceptionReporter.ProcessItemAsync(item);
		}

		/// <summary>
		/// Posts the prompt to the main thread and completes only when that posted work sets the
		/// completion source. Every path, including cancellation and other failures, sets it, so
		/// the queue loop does not wait forever on one item.
		/// </summary>
		public static async Task ProcessItemAsync(ReportQueueItem item)
		{
			var completion = new TaskCompletionSource<bool>();

			AppDelegate.A().BeginInvokeOnMainThread(async () =>
			{
				try
				{
					if (AppDelegate.IsDockIconShown())
					{
						AppDelegate.ToggleDockIconVisibility();
					}

					var window = item.b() ? item.a() : null;

					var confirmed = await ConfirmationPrompt.A(item.A().ShortDisplayMessage, window);
					// A declined prompt force-terminates the process whose id is stored in the
					// item, if there is one and it is still running, and prepares this app to
					// exit. An accepted prompt submits a support ticket.
					if (confirmed == false)
					{
						var processId = item.C();
						if (processId != null)
						{
							var application = NSRunningApplication.GetRunningApplication(processId.Value);
							application?.ForceTerminate();
						}

						AppDelegate.PrepareForExit();
						completion.SetResult(true);
					}
					else
					{
						await SupportReporter.SubmitTicket(item.A(), StringCache.q());

						completion.SetResult(true);
					}
				}
				catch (OperationCanceledException)
				{
					completion.SetResult(true);
				}
				catch (Exception failure)
				{
					// This dialog goes through ShowBundle and the queue, so it appears only after
					// the current item completes.
					ExceptionReporter.Instance?.ShowErrorDialog(failure);
					completion.TrySetResult(true);
				}
			});

			await completion.Task;

			return;
		}

		#endregion

		#region EXCEPTION_SERIALIZATION_MANAGEMENT : RemoteException

		/// <summary>
		/// Installs the pair of converters the remoting layer uses to send a server-side exception
		/// as JSON and rebuild it on the client.
		/// </summary>
		public static void ConfigureRemoting()
		{
			RemotableBase.ServerExceptionFormatter = FormatServerException;
			RemotableBase.ServerExceptionUnformatter = ParseServerException;
		}

		/// <summary>
		/// Sets the flag marking the bundle as a service-boundary exception. System state is
		/// optional: if gathering it throws, the bundle is sent without it.
		/// </summary>
		private static string FormatServerException(Exception error)
		{
			var bundle = new ExceptionBundle(error);

			try
			{
				bundle.SetSystemState(VersionInfo.C());
			}
			catch { }

			bundle.WasServiceBoundaryException = true;

			return bundle.ToJson(Newtonsoft.Json.Formatting.None);
		}

		/// <summary>
		/// If the recorded type name resolves locally and that type has a (string, Exception)
		/// constructor, an instance is created with the short message and the wrapper as inner
		/// exception. In every other case, including any error along the way, the wrapper itself is
		/// returned. For example, a name Type.GetType resolves to InvalidOperationException yields
		/// an InvalidOperationException whose inner exception holds the remote bundle.
		/// </summary>
		private static Exception ParseServerException(string json)
		{
			var message = StringCache.Cj();
			var wrapper = BundleExceptionWrapper.A(json, null);

			#region FORMAT_HELPER_CLASS_INTO_SPECIFIC_EXCEPTION_CLASS_IF_NECESSARY

			try
			{
				message = wrapper.A().ShortDisplayMessage;

				try
				{
					var typeName = wrapper.A().ExceptionType;

					var exceptionType = Type.GetType(typeName);
					if (exceptionType != null)
					{
						var constructor = exceptionType.GetConstructor(new System.Type[]
						{
							typeof(string),
							typeof(Exception)
						});
						if (constructor != null)
						{
							var specific = (Exception)constructor.Invoke(new object[] { message, wrapper });

							return specific;
						}
					}

					return wrapper;
				}
				catch
				{
					return wrapper;
				}
			}
			catch
			{
				return wrapper;
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// Created on first use by NotifyThrottled rather than in the constructor.
		/// </summary>
		private NoticeThrottle noticeThrottle;

		/// <summary>
		/// Only Title and Subtitle reach the throttle and the log; Message is not read here. The
		/// two time spans are fixed when the throttle is first created.
		/// </summary>
		public void NotifyThrottled((string Title, string Message, string Subtitle) notice)
		{
			if (noticeThrottle == null)
			{
				noticeThrottle = new NoticeThrottle(TimeSpan.FromSeconds(15), TimeSpan.FromMinutes(1), (title, subtitle) =>
				{
					DirectoryLocator.a().GetLogger(StringCache.Dv()).Log(LogLevel.Error, StringCache.gn() + title + StringCache.gO() + subtitle);
				});
			}

			noticeThrottle.a(notice.Title, notice.Subtitle);
		}

		public const string FilePrefix = "file:";
	}
}
