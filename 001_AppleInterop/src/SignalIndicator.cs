using System;
using System.Linq;
using a;
using CoreGraphics;
using D;
using Seldevel.Settings;

namespace Apple.Interop
{
	public class SignalIndicator
	{
		private float _position;
		private SampleValue _markerA;
		private SampleValue _markerB;
		private bool _hasMarkerA;
		private bool _hasMarkerB;
		private long _timestamp;

		private float _rangeStart;
		private float _rangeMin;
		private float _rangeMax;
		float _scale;
		private bool _highlight;
		private float _packetLoss;
		private int _sampleCount;

		const float MarkerHeightRatio = 0.4f;
		private const float MaxMarkerSize = 30;
		private const float StrokeWidth = 1.4f;
		private Action _changed;

		readonly CGColor _highlightColor = ChartColors.lj.ToCGColor();

		private void SetValue(ref float field, float value)
		{
			if (field != value)
			{
				field = value;
				_changed();
			}
		}
		private void SetValue(ref long field, long value)
		{
			if (field != value)
			{
				field = value;
				_changed();
			}
		}

		private void SetValue(ref int field, int value)
		{
			if (field != value)
			{
				field = value;
				_changed();
			}
		}

		public void SetPosition(float value) => SetValue(ref _position, value);

		public void SetMarkerA(SampleValue value)
		{
			if (!SampleValue.A(_markerA, value, Comparers.EL))
			{
				_markerA = value;
				_changed();
			}
		}

		public void SetMarkerB(SampleValue value)
		{
			if (!SampleValue.A(_markerB, value, Comparers.EL))
			{
				_markerB = value;
				_changed();
			}
		}

		public void SetHasMarkerA(bool value)
		{
			if (_hasMarkerA != value)
			{
				_hasMarkerA = value;
				_changed();
			}
		}

		public void SetHasMarkerB(bool value)
		{
			if (_hasMarkerB != value)
			{
				_hasMarkerB = value;
				_changed();
			}
		}

		public void SetTimestamp(long value) => SetValue(ref _timestamp, value);

		public void SetRangeStart(float value) => SetValue(ref _rangeStart, value);

		public void SetRangeMin(float value) => SetValue(ref _rangeMin, value);

		public void SetRangeMax(float value) => SetValue(ref _rangeMax, value);

		public void SetScale(float value) => SetValue(ref _scale, value);

		public void SetHighlight(bool value)
		{
			if (_highlight != value)
			{
				_highlight = value;
				_changed();
			}
		}

		public void SetPacketLoss(float value) => SetValue(ref _packetLoss, value);

		public void SetSampleCount(int value) => SetValue(ref _sampleCount, value);

		public SignalIndicator(Action changed)
		{
			_changed = changed;
		}

		public void Draw(bool verticalLine, CGContext ctx, CGRect rect, DisplaySettings settings, StrokeTheme strokeTheme = null,
			FillTheme fillTheme = null)
		{
			var scaleSampleTimesMS = _scale;
			if (scaleSampleTimesMS == 0 || float.IsNaN(scaleSampleTimesMS))
			{
				scaleSampleTimesMS = 1;
			}

			if (settings.ScaleSampleTimesMS > 0)
			{
				scaleSampleTimesMS = settings.ScaleSampleTimesMS;
			}

			ctx.SetFillColor((strokeTheme?.Ng ?? ChartColors.lD).ToCGColor());
			ctx.FillRect(rect);
			ctx.SetFillColor((strokeTheme?.NG ?? ChartColors.lc).ToCGColor());
			ctx.FillRect(new CGRect(0, 0, settings.LatencyLevelCritical / scaleSampleTimesMS * rect.Width, rect.Height));
			ctx.SetFillColor((strokeTheme?.Nf ?? ChartColors.lC).ToCGColor());
			ctx.FillRect(new CGRect(0, 0, settings.LatencyLevelWarn / scaleSampleTimesMS * rect.Width, rect.Height));


			if (_highlight)
			{
				ctx.SetFillColor(_highlightColor);
				ctx.FillRect(rect);
			}


			if (!_highlight)
			{
				if ((_hasMarkerA && _scale == 0) || (_hasMarkerA && !float.IsNaN(_packetLoss) && _packetLoss > 0 && (_hasMarkerB || _packetLoss < 100)))
				{
					ctx.SetFillColor((fillTheme?.my ?? LineColors.mD).ToCGColor());
					var lostPacketPc =
						(float)(settings.GraphPacketLoss && settings.LostPacketPc > 0
							? _packetLoss / settings.LostPacketPc
							: 0f);
					var inset = new CGRect(
						(nfloat)0,
						2f,
						lostPacketPc * rect.Width, (nfloat)(rect.Height - 2 * 2));
					ctx.FillRect(inset);

					ctx.SetStrokeColor((fillTheme?.NB ?? LineColors.ml).ToCGColor());
					ctx.StrokeRectWithWidth(inset.Inset(1f, 1f), 1f);
					ctx.SaveState();
					ctx.ClipToRect(inset);
					ctx.RestoreState();
				}
			}

			var centerY = rect.Height / 2f;
			var radius = rect.Height * MarkerHeightRatio / 2f;
			var size = radius * 2f;
			var trackWidth = rect.Width - size;
			var circleSize = NMath.Min(size, (nfloat)MaxMarkerSize);

			if (settings.DrawLineToShowMinMaxRange && !float.IsNaN(_rangeMin) && !float.IsNaN(_rangeMax))
			{
				if (_rangeMin != 0f || _rangeMax != 0f)
				{
					var tick = radius * 0.8f;
					var minX = (trackWidth * (_rangeMin / scaleSampleTimesMS)) + tick;
					ctx.MoveTo(minX, centerY - tick);
					ctx.AddLineToPoint((trackWidth * (_rangeMin / scaleSampleTimesMS)) + tick, centerY + tick);
					var maxX = (trackWidth * (_rangeMax / scaleSampleTimesMS)) + tick;
					ctx.MoveTo(maxX, centerY - tick);
					ctx.AddLineToPoint((trackWidth * (_rangeMax / scaleSampleTimesMS)) + tick, centerY + tick);
					ctx.MoveTo(minX, centerY);
					ctx.AddLineToPoint(maxX, centerY);
					ctx.SetStrokeColor(fillTheme?.Na.ToCGColor());
					ctx.DrawPath(CGPathDrawingMode.Stroke);
				}
			}

			if (!float.IsNaN(_position))
			{
				var point = new CGPoint(trackWidth * (_position / scaleSampleTimesMS), centerY - radius);
				var offset = (size - circleSize) / 2f;
				var origin = new CGPoint(point.X + offset, point.Y + offset);
				ctx.SetLineWidth(StrokeWidth);
				ctx.SetStrokeColor((fillTheme?.mz ?? LineColors.mI).ToCGColor());
				ctx.StrokeEllipseInRect(new CGRect(origin, new CGSize(circleSize, circleSize)));
			}

			if (!float.IsNaN(_rangeStart) && _rangeStart > 0f)
			{
				var left = trackWidth * (_rangeStart / scaleSampleTimesMS);
				var top = centerY - radius;
				var cgpath = new CGPath();
				cgpath.MoveToPoint(left, top);
				cgpath.AddLineToPoint(left + size, top + size);
				cgpath.MoveToPoint(left, top + size);
				cgpath.AddLineToPoint(left + size, top);
				ctx.SetLineWidth(StrokeWidth);
				ctx.SetStrokeColor((fillTheme?.NA ?? LineColors.mi).ToCGColor());
				ctx.AddPath(cgpath);
				ctx.DrawPath(CGPathDrawingMode.Stroke);
			}

			ctx.SaveState();
			if (verticalLine)
			{
				if (!float.IsNaN(_position))
				{
					var point = new CGPoint(trackWidth * (_position / scaleSampleTimesMS), centerY - radius);
					var offset = (size - circleSize) / 2f;
					var origin = new CGPoint(point.X + offset, point.Y + offset);
					ctx.AddEllipseInRect(new CGRect(origin, new CGSize(circleSize, circleSize)));
					ctx.AddRect(rect);
					ctx.EOClip();
					var lineX = point.X + circleSize / 2f;
					ctx.MoveTo(lineX, 0f);
					ctx.AddLineToPoint(lineX, rect.Height);
				}
			}
			else
			{
				if (!float.IsNaN(_position))
				{
					var point = new CGPoint(trackWidth * (_position / scaleSampleTimesMS), centerY - radius);
					var offset = (size - circleSize) / 2f;
					var origin = new CGPoint(point.X + offset, point.Y + offset);
					ctx.AddEllipseInRect(new CGRect(origin, new CGSize(circleSize, circleSize)));
					ctx.AddRect(rect);
					ctx.EOClip();
				}

				var started = false;
				if (!(_markerA is null))
				{
					var markerX = (trackWidth * (nfloat)(_markerA.a() / scaleSampleTimesMS)) + radius;
					var markerY = (-1 * rect.Height * (nfloat)_markerA.A()) + centerY;
					ctx.MoveTo(markerX, markerY);
					started = true;
				}

				if (!float.IsNaN(_position))
				{
					nfloat positionX;
					if (_position == 0f)
					{
						positionX = radius;
					}
					else
					{
						positionX = (trackWidth * (_position / scaleSampleTimesMS)) + radius;
					}

					nfloat positionY = centerY;
					if (started)
					{
						ctx.AddLineToPoint(positionX, positionY);
					}
					else
					{
						ctx.MoveTo(positionX, positionY);
					}

					started = true;
				}

				if (!(_markerB is null))
				{
					var markerX = (trackWidth * (nfloat)(_markerB.a() / scaleSampleTimesMS)) + radius;
					var markerY = (rect.Height * (nfloat)_markerB.A()) + centerY;
					if (started)
					{
						ctx.AddLineToPoint(markerX, markerY);
					}
					else
					{
						ctx.MoveTo(markerX, markerY);
					}
				}
			}

			ctx.SetLineWidth(StrokeWidth);
			ctx.SetStrokeColor((fillTheme?.mz ?? LineColors.mI).ToCGColor());
			ctx.DrawPath(CGPathDrawingMode.Stroke);
			ctx.RestoreState();
			ctx.Dispose();
		}
	}
}
