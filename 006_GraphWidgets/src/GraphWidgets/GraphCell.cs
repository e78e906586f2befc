using AppKit;
using Callbacks;
using CoreGraphics;
using Seldevel.Model;
using a;
using D;
using F;

namespace GraphWidgets
{
	public class GraphCell : ColumnCell
	{

		private GraphView _shape;
		private GridType _gridType;

		public override bool IsFlipped { get { return true; } }

		public new GraphView Column() { return _shape; }

		private void Column(GraphView shape) { _shape = shape; }

		private BrushStyle ThemeBrush() { return DarkModeDetector.GetThemeSettings(); }

		private PenStyle ThemePen() { return DarkModeDetector.GetThemePalette(); }

		public GraphCell(GridType type, GridRow columnView, ColumnDef columnDef) : base(columnView, columnDef)
		{
			_gridType = type;
			Column(new GraphView(loadComplete));
			CoreGraphics.CGSize s = new(0, 18);
			MinSize = s;
			MaxSize = s;
		}

		public override void ShowRow(TraceRow pingSample)
		{
			base.ShowRow(pingSample);
			Column().SetMinValue(pingSample.MinValue);
			Column().SetMaxValue(pingSample.MaxValue);
			Column().SetTimeRelativeToValueStart(pingSample.ValueStart);
			Column().SetTimeRelativeToValueEnd(pingSample.ValueEnd);
			Column().SetValueSpots(pingSample.Values);
			Column().SetMaxValueRecorded(pingSample.MaxValueRecorded);
			Column().SetValueHeldInInterval(pingSample.ValueHeldInInterval);
			Column().SetLatest(pingSample.IsLatest);
			Column().SetStart(pingSample.Start);
			Column().SetEnd(pingSample.End);
			Column().SetInProgress(pingSample.InProgress);
			Column().SetDuration((long)pingSample.Duration);
			Column().SetTimeValueMode(pingSample.TimeValueMode);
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
