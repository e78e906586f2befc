using System;
using a;
using c;
using CoreGraphics;
using CoreText;
using D;
using Native;
using Seldevel.Settings;
using Seldevel.Utils;

namespace Apple.Interop
{
	public class LatencyGraph
	{
		public readonly DisplaySettings DisplaySettings;

		public TextMeasurer Font { get; set; }
		public ScaleProvider ScaleFunction { get; private set; }
		public PeriodProvider PeriodFunction { get; private set; }
		public nfloat Scale { get; set; }

		private SampleHistory _meterAreaDataDrawersDataSource;

		public LatencyGraph(DisplaySettings displaySettings, SampleHistory history, PeriodProvider periodFunc, ScaleProvider scaleFunc)
		{
			Font = new TextMeasurer(new CTFont(StringTable.GetString8(), 10.5f));
			DisplaySettings = displaySettings;
			_meterAreaDataDrawersDataSource = history;
			PeriodFunction = periodFunc;
			ScaleFunction = scaleFunc;
		}

		public void DrawTimeTicks(CGContext ctx, CGRect rect, CGColor lineColor = null)
		{
			var safeRange = _meterAreaDataDrawersDataSource.l() - _meterAreaDataDrawersDataSource.L();
			if (safeRange == TimeSpan.Zero)
				return;

			var upPc = (nfloat)((_meterAreaDataDrawersDataSource.k() - _meterAreaDataDrawersDataSource.L()).TotalMilliseconds / safeRange.TotalMilliseconds);
			var downPc = (nfloat)((_meterAreaDataDrawersDataSource.I() - _meterAreaDataDrawersDataSource.L()).TotalMilliseconds / safeRange.TotalMilliseconds);

			var upX = rect.Width * upPc;
			var downX = rect.Width * downPc;

			var mY = rect.Height / 2;

			ctx.MoveTo(0, mY);
			ctx.AddLineToPoint(upX, mY);
			ctx.MoveTo(downX, mY);
			ctx.AddLineToPoint(rect.Width, mY);

			ctx.SetStrokeColor(lineColor ?? ChartColors.le.ToCGColor());
			ctx.SetLineWidth(0.5f);

			ctx.MoveTo(upX, 1.5f);
			ctx.AddLineToPoint(upX, rect.Height - 1.5f);
			ctx.MoveTo(upX - 1.5f, 0);
			ctx.AddLineToPoint(upX, 1.5f);

			ctx.MoveTo(upX - 1.5f, rect.Height);
			ctx.AddLineToPoint(upX, rect.Height - 1.5f);



			ctx.MoveTo(downX, 1.5f);
			ctx.AddLineToPoint(downX, rect.Height - 1.5f);
			ctx.MoveTo(downX + 1.5f, 0);
			ctx.AddLineToPoint(downX, 1.5f);

			ctx.MoveTo(downX + 1.5f, rect.Height);
			ctx.AddLineToPoint(downX, rect.Height - 1.5f);

			ctx.StrokePath();
		}

		public void DrawScaleGrid(CGContext ctx, CGRect rect, CGColor gridColor = null, CGColor criticalColor = null, CGColor warnColor = null)
		{
			ctx.SaveState();
			ctx.ClipToRect(rect);

			float scaleSampleTimesMS = DisplaySettings.ScaleSampleTimesMS > 0 ? DisplaySettings.ScaleSampleTimesMS : _meterAreaDataDrawersDataSource.N();

			ctx.ScaleCTM(-1, -1);
			ctx.TranslateCTM(-rect.Width, -rect.Height);

			ctx.SetFillColor(gridColor ?? ChartColors.lA.ToCGColor());
			ctx.FillRect(rect);

			ctx.SetFillColor(criticalColor ?? ChartColors.LZ.ToCGColor());
			ctx.FillRect(new CGRect(0, 0, rect.Width, DisplaySettings.LatencyLevelCritical / scaleSampleTimesMS * rect.Height));

			ctx.SetFillColor(warnColor ?? ChartColors.LY.ToCGColor());
			ctx.FillRect(new CGRect(0, 0, rect.Width, DisplaySettings.LatencyLevelWarn / scaleSampleTimesMS * rect.Height));

			ctx.RestoreState();
		}
		public delegate float ScaleProvider();
		public delegate float PeriodProvider();
		public void DrawLatencyBars(CGContext context, CGRect rect, CGColor barColor = null, CGColor gridLineColor = null, CGColor breakLineColor = null)
		{
			var scale = ScaleFunction();
			var period = PeriodFunction();

			var lineWidth = 1f / scale;

			var offset = _meterAreaDataDrawersDataSource.I().FloorToWholePeriod(_meterAreaDataDrawersDataSource.m()) - _meterAreaDataDrawersDataSource.I();
			var shift = (float)(offset.Ticks / (double)_meterAreaDataDrawersDataSource.m()) / scale;
			shift *= period;
			shift = (float)Math.Floor(shift);
			shift /= period;

			context.SetShouldAntialias(false);
			context.SetAllowsAntialiasing(false);

			context.ClipToRect(rect);

			context.SaveState();
			try
			{
				var currentPath = new CGPath();

				var yLines = _meterAreaDataDrawersDataSource.A(DisplaySettings, (float)rect.Height);

				for (int index = 0; index < yLines.A().Count; index++)
				{
					var y = yLines.A()[index];
					currentPath.MoveToPoint(new CGPoint(0f, y));
					currentPath.AddLineToPoint(new CGPoint(rect.Width, (nfloat)y));
				}

				var ticksPerPixel = (long)((nfloat)_meterAreaDataDrawersDataSource.h().Ticks / rect.Width);
				var dashPhase = (nfloat)(-1f * shift) + NMath.Floor((nfloat)((_meterAreaDataDrawersDataSource.I().FloorToWholePeriod(ticksPerPixel) - _meterAreaDataDrawersDataSource.L()).Ticks / ticksPerPixel)) % (nfloat)7;

				context.SetLineDash(dashPhase, new nfloat[] { 7, 7 });
				context.SetStrokeColor(gridLineColor ?? StrokeTheme.Ne.ToCGColor());
				context.SetLineWidth(lineWidth);
				context.AddPath(currentPath);
				context.DrawPath(CGPathDrawingMode.Stroke);
			}
			finally
			{
				context.RestoreState();
			}
			var samples = _meterAreaDataDrawersDataSource.s();
			float sampleScale = DisplaySettings.ScaleSampleTimesMS > 0 ? DisplaySettings.ScaleSampleTimesMS : _meterAreaDataDrawersDataSource.N();


			var breakPath = new CGPath();
			var barPath = new CGPath();
			var lossPath = new CGPath();

			foreach (var sample in samples)
			{
				if (sample == null || !sample.cP || sample.a() == PaletteColors.LQ)
					continue;

				var x = sample.A() / scale;

				if (sample.g())
				{
					breakPath.MoveToPoint((nfloat)x, (nfloat)0);
					breakPath.AddLineToPoint((nfloat)x, rect.Height);
				}

				if (sample.a() >= 0)
				{
					var top = (float)Math.Round((double)((nfloat)(sample.a() / sampleScale) * (rect.Height - 2)));
					var bottom = top + 2;

					if (!float.IsNaN(sample.B()))
					{
						top = (float)Math.Round((double)((nfloat)(sample.B() / sampleScale) * (rect.Height - 2)));
					}

					barPath.MoveToPoint((nfloat)x, (nfloat)top);
					barPath.AddLineToPoint((nfloat)x, (nfloat)bottom);
				}

				if (sample.h())
				{
					var lostPacketPc = DisplaySettings.GraphPacketLoss && DisplaySettings.LostPacketPc > 0 ? (nfloat)(sample.i() / DisplaySettings.LostPacketPc) * rect.Height : (nfloat)0;

					lossPath.MoveToPoint((nfloat)x, (nfloat)0);
					lossPath.AddLineToPoint((nfloat)x, lostPacketPc);
				}
			}

			context.ScaleCTM(1, -1);
			context.TranslateCTM(shift + 1, -rect.Height);

			context.AddPath(breakPath);
			context.SetStrokeColor(breakLineColor ?? ChartColors.lj.ToCGColor());
			context.SetLineWidth(lineWidth);
			context.StrokePath();

			if (DisplaySettings.LostPacketPc >= 0)
			{
				context.AddPath(lossPath);
				context.SetStrokeColor(ChartColors.ln.ToCGColor());
				context.SetLineWidth(lineWidth);
				context.StrokePath();
			}

			context.AddPath(barPath);
			context.SetStrokeColor(barColor ?? LineColors.mA.ToCGColor());
			context.SetLineWidth(lineWidth);
			context.StrokePath();
		}
		public void DrawSampleLabels(CGContext ctx, CGRect rect, CGColor textColor = null)
		{
			var buckets = _meterAreaDataDrawersDataSource.A().A(new Func<string, double>(Font.MeasureWidthValue), (int)rect.Width);
			var top = (rect.Height - Font.GetCapHeight()) / 2;

			foreach (var bucket in buckets)
			{
				ctx.SetFillColor(ChartColors.lg.ToCGColor());
				ctx.FillRect(new CGRect(bucket.a() + bucket.B() - 0.5, 0, 1, 4));
				Font.DrawLeftAligned(ctx, bucket.A(), (nfloat)bucket.a(), top, Font.GetCapHeight(), textColor ?? ChartColors.e(default(ColorRole)).ToCGColor());
			}

		}
	}
}
