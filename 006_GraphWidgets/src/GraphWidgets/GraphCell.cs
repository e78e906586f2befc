/*
 * Draws a graph column by feeding a row's values into a SignalIndicator and letting the indicator
 * paint the cell. ShowRow sets the base text, then copies each TraceRow field into the indicator.
 * DrawRect clears to transparent and asks the indicator to draw with the owner's display settings
 * and the current theme brush and pen. The indicator's loadComplete callback marks the cell for
 * redisplay.
 */
using AppKit;
using Callbacks;
using CoreGraphics;
using Seldevel.Model;
using a;
using D;
using Apple.Interop;

namespace GraphWidgets
{
	public class GraphCell : ColumnCell
	{

		private SignalIndicator _shape;
		private GridType _gridType;

		public override bool IsFlipped { get { return true; } }

		/// <summary>
		/// Hides the base Column(). Inside this class it returns the indicator, while ColumnCell's
		/// own code still gets the ColumnDef.
		/// </summary>
		public new SignalIndicator Column() { return _shape; }

		private void Column(SignalIndicator shape) { _shape = shape; }

		private BrushStyle ThemeBrush() { return DarkModeDetector.GetThemeSettings(); }

		private PenStyle ThemePen() { return DarkModeDetector.GetThemePalette(); }

		public GraphCell(GridType type, GridRow columnView, ColumnDef columnDef) : base(columnView, columnDef)
		{
			_gridType = type;
			Column(new SignalIndicator(loadComplete));
			// Equal MinSize and MaxSize fix the height at 18, the same as ColumnCell.RowHeight.
			CoreGraphics.CGSize s = new(0, 18);
			MinSize = s;
			MaxSize = s;
		}

		public override void ShowRow(TraceRow pingSample)
		{
			base.ShowRow(pingSample);
			Column().SetRangeMin(pingSample.MinValue);
			Column().SetRangeMax(pingSample.MaxValue);
			Column().SetMarkerA(pingSample.ValueStart);
			Column().SetMarkerB(pingSample.ValueEnd);
			Column().SetPosition(pingSample.Values);
			Column().SetRangeStart(pingSample.MaxValueRecorded);
			Column().SetScale(pingSample.ValueHeldInInterval);
			Column().SetHighlight(pingSample.IsLatest);
			Column().SetHasMarkerA(pingSample.Start);
			Column().SetHasMarkerB(pingSample.End);
			Column().SetPacketLoss(pingSample.InProgress);
			Column().SetTimestamp((long)pingSample.Duration);
			Column().SetSampleCount(pingSample.TimeValueMode);
		}
		public override void DrawRect(CGRect dirtyRect)
		{
			CoreGraphics.CGContext thisContext = NSGraphicsContext.CurrentContext.GraphicsPort;
			CoreGraphics.CGRect bounds = Bounds;
			thisContext.SetFillColor(NSColor.Clear.CGColor);
			thisContext.FillRect(bounds);
			Column().Draw(_gridType == GridType.Detail, thisContext, bounds, owner.displaySettings, ThemeBrush(), ThemePen());
		}

		private void loadComplete()
		{
			NeedsDisplay = true;
		}
	}
}
