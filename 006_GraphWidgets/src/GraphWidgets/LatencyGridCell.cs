/*
 * Draws one grid cell as a rounded pill whose fill color tracks a latency value against the
 * owner's warning and critical thresholds, with the latency text centered inside it for Latency
 * grids and small status glyphs near the right edge. ShowRow copies the latency and three boolean
 * flags out of a TraceRow and calls AppShell.ButtonStyler.A(this) only when one of them changes.
 * DrawRect reads the flags again from the owner's current row item, so the glyphs follow that row
 * rather than the cached fields.
 */
using System;
using AppKit;
using CoreGraphics;
using Seldevel.Controller;
using Seldevel.Model;

namespace GraphWidgets {
	public class LatencyGridCell : Callbacks.ColumnCell {
	
		/// <summary>
		/// NaN means no value: Background returns clear for it.
		/// </summary>
		float latency;
		bool sleepState;
		
		/// <summary>
		/// Orange used for the pause bars, both alone and when stacked above the gray bars.
		/// </summary>
		static readonly CGColor pauseColor = NSColor.FromRgb (255, 165, 0).CGColor;
		bool stoppedState;
		
		/// <summary>
		/// Loaded on first access and shared by every cell; the resource name comes from the string
		/// cache.
		/// </summary>
		static Lazy <AppKit.NSImage> statusImage = new Lazy <AppKit.NSImage> (() => AppShell.AppDelegate.LoadImageResource (App.StringTables.StringCache.cM ()));
		
		GridType gridType;
		bool sendState;
		CoreText.CTStringAttributes textAttributes;
	
		static NSImage StatusImage {
			get { return statusImage.Value; }
		}
		
		
		public LatencyGridCell (GridType gridType, Callbacks.GridRow row, ColumnDef column) : base (row, column) {
			this.gridType = gridType;
			// Built once from the cell's font size and name, so later font changes do not reach
			// the drawn latency text.
			textAttributes = new CoreText.CTStringAttributes { Font = new CoreText.CTFont (Font.FontName, Font.PointSize) };
		}


		public override void ShowRow (TraceRow row)
		{
			base.ShowRow (row);
			SetLatency (row.e ());
			
			// Each flag is compared before assignment so ButtonStyler.A runs only on a real
			// change, not on every row refresh.
			if (row.M () != sleepState) {
				sleepState = row.M ();
				AppShell.ButtonStyler.A (this);
			}
			
			if (gridType == GridType.Status) {
				// Paused status counts only in Status grids, so stoppedState stays false
				// elsewhere; DrawRect applies the same condition when it picks the pause glyph.
				if (stoppedState != (row?.c () == CollectorStatus.Paused)) {
					stoppedState = row?.c () == CollectorStatus.Paused;
					AppShell.ButtonStyler.A (this);
				}
			}
			
			if (sendState != row?.D ()) {
				sendState = (row?.D () ?? false);
				AppShell.ButtonStyler.A (this);
			}
		}

		public float GetLatency ()
		{
			return latency;
		}

		public void SetLatency (float value)
		{
			// NaN never equals itself, so passing NaN repeats the assignment and the
			// ButtonStyler.A call each time.
			if (latency != value) {
				latency = value;
				AppShell.ButtonStyler.A (this);
			}
		}
		
		
		CGColor Background {
			get {
				if (float.IsNaN (latency)) {
					return NSColor.Clear.CGColor;
				}
				
				// Bands are half-open: with warn 100 and critical 300, a latency of 99 gets the
				// first color, 100 up to just under 300 the second, and 300 or more the third.
				if (latency < owner.displaySettings.LatencyLevelWarn) {
					return Apple.Interop.ColorExtensions.ToCGColor (D.ThemeAttributes.A (DarkModeDetector.GetAppearanceMode ()));
				}
				
				if (latency < owner.displaySettings.LatencyLevelCritical) {
					return Apple.Interop.ColorExtensions.ToCGColor (D.ThemeAttributes.a (DarkModeDetector.GetAppearanceMode ()));
				}
				
				return Apple.Interop.ColorExtensions.ToCGColor (D.ThemeAttributes.B (DarkModeDetector.GetAppearanceMode ()));
			}
		}


		public override bool IsFlipped {
			get {
				return true;
			}
		}
		
		
		public override void DrawRect (CGRect rect)
		{
			var ctx = AppKit.NSGraphicsContext.CurrentContext.GraphicsPort;
			var text = (Foundation.NSMutableAttributedString) null;
			var iconWidth = (nfloat) 0.0;
			var iconHeight = Bounds.Height - 2.0;
			var iconRadius = iconHeight / 2.0;
			
			if (gridType == GridType.Latency) {
				text = new Foundation.NSMutableAttributedString (Value, textAttributes);
				text.AddAttribute (
					NSStringAttributeKey.ParagraphStyle,
					new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center },
					new Foundation.NSRange (0, text.Length));
					
				// Pill width is the text width plus one radius, but never less than a circle: with
				// Bounds.Height 20 (height 18, radius 9), text 30 wide gives 39 and text 5 wide
				// gives 18.
				iconWidth = (nfloat) Math.Max (text.Size.Width + iconRadius, iconHeight);
			}
			else {
				iconWidth = iconHeight;
			}
			
			// Offset by 1 so the pill keeps a 1-point margin inside the flipped bounds.
			var bgRect = new CGRect (1, 1, iconWidth, iconHeight);			
			var bgPath = NSBezierPath.FromRoundedRect (bgRect, iconRadius, iconRadius);

			ctx.SetFillColor (Background);
			bgPath.Fill ();

			if (gridType == GridType.Latency) {
				if (Background == NSColor.Clear.CGColor) {
					TraceWindows.HR.A (text, Callbacks.ColumnCell.ControlTextColor);
				}
				// Centers the text vertically: height 20 and text height 14 move the rect down by
				// 3, to Y 4.
				var textHeight = (Bounds.Height - text.Size.Height) / 2.0;
				bgRect.Y += textHeight;
				text.DrawInRect (bgRect);
			}
			
			var sleep = owner.RowItem ()?.M ()??false;
			var receive = gridType == GridType.Status && owner.RowItem ()?.c () == CollectorStatus.Paused;
			var send = owner.RowItem ()?.D () ?? false;
			
			// Combined states draw shorter gray bars with the pause bars or status image stacked
			// above them; a single state uses the taller standalone forms further down.
			if (sleep && receive) {

				ctx.SaveState ();
				{
					// Flips the context back to y-up with the origin at the bottom, then shifts it
					// to 20 points left of the right edge, so the glyph rectangles below are
					// measured upward from the cell's bottom.
					ctx.TranslateCTM (0, Bounds.Height);
					ctx.ScaleCTM (1, -1);
					ctx.TranslateCTM (Bounds.Width - 20, 0);
					ctx.SetFillColor (NSColor.Gray.CGColor);
					ctx.FillRect (new CGRect (0, 1, 3, 3));
					ctx.FillRect (new CGRect (4, 1, 3, 5));
					ctx.FillRect (new CGRect (8, 1, 3, 4));
					
					ctx.SetFillColor (pauseColor);
					ctx.FillRect (new CGRect (2, 7, 3, 8));
					ctx.FillRect (new CGRect (7, 7, 3, 8));
				}
				ctx.RestoreState ();
				
			} else if (sleep && send) {
				
				ctx.SaveState ();
				{
					ctx.TranslateCTM (0, Bounds.Height);
					ctx.ScaleCTM (1, -1);
					ctx.TranslateCTM (Bounds.Width - 20, 0);
					ctx.SetFillColor (NSColor.Gray.CGColor);
					ctx.FillRect (new CGRect (0, 1, 3, 3));
					ctx.FillRect (new CGRect (4, 1, 3, 5));
					ctx.FillRect (new CGRect (8, 1, 3, 4));
				}
				ctx.RestoreState ();
				
				ctx.SaveState ();
				{
					ctx.TranslateCTM (0, Bounds.Height);
					ctx.ScaleCTM (1, -1);
					ctx.TranslateCTM (Bounds.Width - 20, 0);
					var iRect = new CGRect (0, 6.5, StatusImage.Size.Height * 1.15, StatusImage.Size.Width * 1.15);
					var iImg = StatusImage.AsCGImage (ref iRect, null, null);
					ctx.InterpolationQuality = CGInterpolationQuality.High;
					ctx.DrawImage (iRect, iImg);
				}
				ctx.RestoreState ();
				
			} else {
				if (sleep) {
					ctx.SaveState ();
					{
						ctx.TranslateCTM (0, Bounds.Height);
						ctx.ScaleCTM (1, -1);
						ctx.TranslateCTM (Bounds.Width - 20, 0);
						ctx.SetFillColor (NSColor.Gray.CGColor);
						ctx.FillRect (new CGRect (0, 2, 3, 6));
						ctx.FillRect (new CGRect (4, 2, 3, 10));
						ctx.FillRect (new CGRect (8, 2, 3, 8));
					}
					ctx.RestoreState ();
				}
				
				if (receive) {
					ctx.SaveState ();
					{
						ctx.TranslateCTM (0, Bounds.Height);
						ctx.ScaleCTM (1, -1);
						ctx.TranslateCTM (Bounds.Width - 20, 0);
						ctx.SetFillColor (pauseColor);
						ctx.FillRect (new CGRect (2, 4, 3, 10));
						ctx.FillRect (new CGRect (7, 4, 3, 10));
					}
					ctx.RestoreState ();
				}
				else if (send) {
					ctx.SaveState ();
					{
						ctx.TranslateCTM (0, Bounds.Height);
						ctx.ScaleCTM (1, -1);
						ctx.TranslateCTM (Bounds.Width - 20, 0);
						var iRect = new CGRect (0, 3, StatusImage.Size.Height * 1.2, StatusImage.Size.Width * 1.2);
						var iImg = StatusImage.AsCGImage (ref iRect, null, null);
						ctx.InterpolationQuality = CGInterpolationQuality.High;
						ctx.DrawImage (iRect, iImg);
					}
					ctx.RestoreState ();
				}
			}
		}
	}
}
