#region Using Directives

using Seldevel.PacketGenerator;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using AppKit;

using CoreAnimation;

using CoreGraphics;

using Foundation;
using System.Runtime.CompilerServices;

using AppShell;
using App.StringTables;
using GraphWidgets;
using HubServer;
using TraceWindows;

#endregion Using Directives

namespace IxdaRex.Mac
{
	/// <summary>
	/// The base content view of a trace window.
	/// </summary>
	[global::System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class BaseTraceWindowContentView : NSView
	{
		#region Private Fields

		TraceGridView traceGrid;
		GraphHolderView timeGraphHolder;
		FlippedScrollView timeGraphScrollView;
		NSSplitView userAlertSplitView;
		UserAlertPanel userAlertView;
		MainGraphSplitView splitView;
		MaintenanceBar maintenanceStatusBar;
		EventHandler<bool> maintenanceStatusBarVisibilityChanged;
		CloudConnectBar cloudConnectStatusBar;
		NSSlider timeSliderView;
		Func<string, Task> pp2DragDroppedAsync;

		#endregion Private Fields

		#region Public Fields

		public float HiddenTimeGraphSplitterSize;

		#endregion Public Fields

		#region UI Properties

		public TraceGridView TraceGrid
		{
			get
			{
				return traceGrid;
			}
			set
			{
				traceGrid = value;
			}
		}

		public GraphHolderView TimeGraphHolder
		{
			get
			{
				return timeGraphHolder;
			}
			set
			{
				timeGraphHolder = value;
			}
		}

		public FlippedScrollView TimeGraphScrollView
		{
			get
			{
				return timeGraphScrollView;
			}
			set
			{
				timeGraphScrollView = value;
			}
		}

		public NSSplitView UserAlertSplitView
		{
			get
			{
				return userAlertSplitView;
			}
			set
			{
				userAlertSplitView = value;
			}
		}

		public UserAlertPanel UserAlertView
		{
			get
			{
				return userAlertView;
			}
			set
			{
				userAlertView = value;
			}
		}

		public MainGraphSplitView SplitView
		{
			get
			{
				return splitView;
			}
			set
			{
				splitView = value;
			}
		}

		public MaintenanceBar MaintenanceStatusBar
		{
			get
			{
				return maintenanceStatusBar;
			}
			set
			{
				maintenanceStatusBar = value;
			}
		}

		/// <summary>
		/// Event raised when the visibility of <see cref="MaintenanceStatusBar"/> changes.
		/// </summary>
		public event EventHandler<bool> MaintenanceStatusBarVisibilityChanged
		{
			add
			{
				EventHandler<bool> eventHandler = maintenanceStatusBarVisibilityChanged;
				EventHandler<bool> comparisonValue;
				do
				{
					comparisonValue = eventHandler;
					EventHandler<bool> newValue = (EventHandler<bool>)Delegate.Combine(comparisonValue, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref maintenanceStatusBarVisibilityChanged, newValue, comparisonValue);
				}
				while (eventHandler != comparisonValue);
			}
			remove
			{
				EventHandler<bool> eventHandler = maintenanceStatusBarVisibilityChanged;
				EventHandler<bool> comparisonValue;
				do
				{
					comparisonValue = eventHandler;
					EventHandler<bool> newValue = (EventHandler<bool>)Delegate.Remove(comparisonValue, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref maintenanceStatusBarVisibilityChanged, newValue, comparisonValue);
				}
				while (eventHandler != comparisonValue);
			}
		}

		public CloudConnectBar CloudConnectStatusBar
		{
			get
			{
				return cloudConnectStatusBar;
			}
			set
			{
				cloudConnectStatusBar = value;
			}
		}

		public NSSlider TimeSliderView
		{
			get
			{
				return timeSliderView;
			}
			set
			{
				timeSliderView = value;
			}
		}

		/// <summary>
		/// Event raised when a legacy project file is dragged and dropped
		/// into the content view. The content view will only allow files with
		/// the legacy project file extension to be dragged and dropped in.
		/// </summary>
		public event Func<string, Task> PP2DragDroppedAsync
		{
			add
			{
				Func<string, Task> eventHandler = pp2DragDroppedAsync;
				Func<string, Task> comparisonValue;
				do
				{
					comparisonValue = eventHandler;
					Func<string, Task> newValue = (Func<string, Task>)Delegate.Combine(comparisonValue, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref pp2DragDroppedAsync, newValue, comparisonValue);
				}
				while (eventHandler != comparisonValue);
			}
			remove
			{
				Func<string, Task> eventHandler = pp2DragDroppedAsync;
				Func<string, Task> comparisonValue;
				do
				{
					comparisonValue = eventHandler;
					Func<string, Task> newValue = (Func<string, Task>)Delegate.Remove(comparisonValue, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref pp2DragDroppedAsync, newValue, comparisonValue);
				}
				while (eventHandler != comparisonValue);
			}
		}

		public float TimeGraphSplitterSize
		{
			get
			{
				if (TimeGraphScrollView.Hidden)
				{
					return HiddenTimeGraphSplitterSize;
				}
				// https://xamarin.github.io/PlatformAPI/PlatformAPI/Xamarin.Mac/AppKit/NSSplitView#View_Presentation
				if ((SplitView?.Subviews.Length ?? 1) < 2)
				{
					return 0;
				}
				return (float)(SplitView?.Subviews[1].Frame.Height ?? 0);
			}
			set
			{
				if (TimeGraphScrollView.Hidden)
				{
					HiddenTimeGraphSplitterSize = value;
				}
				else
				{
					// https://xamarin.github.io/PlatformAPI/PlatformAPI/Xamarin.Mac/AppKit/NSSplitView#View_Presentation
					if (SplitView.Subviews.Length == 1)
					{
						// There is only one view in the split view,
						// so the size of the single subview must
						// match the size of the NSSplitView.
						SplitView.Subviews[0].SetFrameSize(SplitView.Frame.Size);
					}
					else if (SplitView.Subviews.Length == 2)
					{
						// There are two views in the sit view.
						if (value > (Frame.Height - 10) ||
							value < 10)
						{
							value = (float)Frame.Height / Math.Max(1, SplitView.Subviews.Length);
						}
						// If we have a minimum size of 10, any splitter value
						// that would imply a smaller container or larger
						// time graph would break the limits.
						SplitView.SetPositionOfDivider(
							(float)Math.Round(Frame.Height - value - SplitView.DividerThickness),
							0
						);
						// Just in case the split view bounds do not
						// work, we set the size/position of the two
						// slplit views manually.
						// Set size of upper subview to take up space
						// available not used by the time graph.
						SplitView.Subviews[0].SetFrameSize(
							new CGSize(
								SplitView.Frame.Width,
								Frame.Height - value - SplitView.DividerThickness
							)
						);
						// Move time graph to its new position.
						SplitView.Subviews[1].SetFrameOrigin(
							new CGPoint(
								0,
								Frame.Height - value
							)
						);
						// Set size of time graph
						SplitView.Subviews[1].SetFrameSize(
							new CGSize(
								SplitView.Frame.Width,
								value
							)
						);
					}
				}
			}
		}

		#endregion UI Properties

		#region Constructors

		public BaseTraceWindowContentView() : base()
		{
			RegisterForDraggedTypes(new string[] {
				NSPasteboard.NSUrlType
			});
			CanDrawConcurrently = true;
		}

		#endregion Constructors

		#region Public Methods

		private string FileFromDragInfo(NSDraggingInfo sender)
		{
			NSPasteboard pboard = sender.DraggingPasteboard;
			if (!(pboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) is NSArray filenames)
					|| filenames.Count == 0)
			{
				return null;
			}
			NSString file = filenames.GetItem<NSString>(0);
			return file;
		}

		private NSDragOperation DragOperationFromInfo(NSDraggingInfo sender)
		{
			string filePath = FileFromDragInfo(sender);
			string fileExtension = Path.GetExtension(filePath);
			if (fileExtension == StringCache.cl())
			{
				return NSDragOperation.Link;
			}
			return NSDragOperation.None;
		}

		public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
		{
			return DragOperationFromInfo(sender);
		}

		public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
		{
			return DragOperationFromInfo(sender);
		}

		public override bool PrepareForDragOperation(NSDraggingInfo sender)
		{
			return true;
		}

		public override bool PerformDragOperation(NSDraggingInfo sender)
		{
			return true;
		}

		public override void ConcludeDragOperation(NSDraggingInfo sender)
		{
			string filePath = FileFromDragInfo(sender);
			Task.Run(async () =>
			{
				if (pp2DragDroppedAsync != null)
				{
					await pp2DragDroppedAsync(filePath);
				}
			});
		}

		/// <summary>
		/// Creates or updates the time slider to fit the content view.
		/// </summary>
		public void CreateOrUpdateTimeSlider()
		{
			// Get the height
			nfloat y = (MaintenanceStatusBar?.Hidden ?? true)
				? 0
				: MaintenanceStatusBar?.VisibleRect().Height ?? 30;
			nfloat height = 30;
			CGRect sliderRect = new CGRect(0, y, 100, height);
			if (TimeSliderView != null)
			{
				// Update
				TimeSliderView.Frame = sliderRect;
			}
			else
			{
				// Create it.
				var sliderControl = new NSSlider(sliderRect)
				{
					WantsLayer = true,
					DoubleValue = 50.0f,
					MinValue = 0.0f,
					MaxValue = 100.0f,
					AutoresizingMask = NSViewResizingMask.WidthSizable,
					Continuous = true,
					SliderType = NSSliderType.Linear,
					Hidden = true
				};
				// Make it mostly transparent.
				if (sliderControl.Layer != null)
				{
					sliderControl.Layer.BackgroundColor = NSColor.FromHsba(0, 0, 0, 0.03f).CGColor;
				}
				TimeSliderView = sliderControl;
				AddSubview(TimeSliderView);
			}
		}

		#endregion Public Methods
	}
}
