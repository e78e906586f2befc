/*
 * Renders one text column of a grid row as a text view that cannot be edited or selected. The
 * constructor builds one attribute dictionary holding the color, paragraph style and font. ShowRow
 * and MeasureTextWidth both use that dictionary, so measured widths match the drawn text. ShowRow
 * gets its text from the column definition, and UpdateTextColor follows the owning row's selection
 * state.
 */
using AppKit;
using Foundation;
using HubServer;
using TraceWindows;
using Seldevel.Model;
using a;
using c;
using e;

namespace Callbacks
{
	public class ColumnCell : NSTextView, ITextMeasurer
	{
		private ColumnDef _columnDef;
		private TraceRow _pingSample;
		private string _displayedText;
		protected GridRow owner;
		public const float RowHeight = 18.0f;
		private NSMutableDictionary _textAttributes;
		/// <summary>
		/// Shared by all cells; ViewDidChangeEffectiveAppearance rebuilds both so they follow the
		/// current appearance.
		/// </summary>
		internal static NSColor SelectedTextColor = NSColor.AlternateSelectedControlText.ColorWithAlphaComponent(0.95f);
		internal static NSColor ControlTextColor = NSColor.ControlText.ColorWithAlphaComponent(0.8f);

		public ColumnDef Column() { return _columnDef; }

		private void Column(ColumnDef columnDef) { _columnDef = columnDef; }

		public override void ViewDidChangeEffectiveAppearance()
		{
			base.ViewDidChangeEffectiveAppearance();
			TextColor = NSColor.Text;

			SelectedTextColor = NSColor.AlternateSelectedControlText.ColorWithAlphaComponent(0.95f);
			ControlTextColor = NSColor.ControlText.ColorWithAlphaComponent(0.8f);

			UpdateTextColor();
			NeedsDisplay = true;
		}


		public ColumnCell(GridRow rowView, ColumnDef columnDef)
		{
			owner = rowView;
			CanDrawConcurrently = false;
			DrawsBackground = false;
			Column(columnDef);
			// Makes this cell the column's text measurer, so MeasureTextWidth below serves that
			// column.
			columnDef.TextMeasurer = this;
			Editable = false;
			Selectable = false;
			_textAttributes = new();
			_textAttributes[NSStringAttributeKey.ForegroundColor] = NSColor.Text;
			NSMutableParagraphStyle paragraphStyle = new();
			// Truncating and paragraph columns cut at the tail and switch to a monospaced-digit
			// font; all other columns cut in the middle.
			if (columnDef is TruncatingColumnDef || columnDef is ParagraphColumnDef)
			{
				paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
				Font = FontFactory.MonospacedDigitSystemFont(Font.PointSize, null);
			}
			else
			{
				paragraphStyle.TighteningFactorForTruncation = 10;
				paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
			}
			paragraphStyle.Alignment = AlignmentMapper.ConvertAlignment(columnDef.Align);
			DefaultParagraphStyle = paragraphStyle;
			TextContainerInset = new CoreGraphics.CGSize(0, 3);

			TextColor = NSColor.Text;
			Alignment = AlignmentMapper.ConvertAlignment(columnDef.Align);
			_textAttributes.Add(NSStringAttributeKey.ParagraphStyle, paragraphStyle);
			// The font is added after the possible font swap above, so measured text uses the font
			// that is actually drawn.
			_textAttributes.Add(NSStringAttributeKey.Font, Font);
			MinSize = new CoreGraphics.CGSize(0, RowHeight);
			UpdateTextColor();
		}

		public float MeasureTextWidth(ColumnDef columnDef, string text)
		{
			NSAttributedString attributedString = new(text, _textAttributes);
			return (float)attributedString.Size.Width;
		}

		/// <summary>
		/// Returning null keeps this view from becoming the target of clicks, so mouse events reach
		/// the views behind it; HitTestView gives subclasses the normal test.
		/// </summary>
		public override NSView HitTest(CoreGraphics.CGPoint aPoint)
		{
			return null;
		}

		protected NSView HitTestView(CoreGraphics.CGPoint aPoint)
		{
			return base.HitTest(aPoint);
		}

		/// <summary>
		/// A null sample is stored but leaves the old text on screen. Comparing with _displayedText
		/// skips rebuilding the text storage when the value has not changed.
		/// </summary>
		public virtual void ShowRow(TraceRow pingSample)
		{
			this._pingSample = pingSample;
			if (this._pingSample != null)
			{
				string newValue = this.Column().GetDisplayText(this._pingSample);
				if (this._displayedText != newValue)
				{
					((NSMutableAttributedString)TextStorage).SetString(new NSAttributedString(newValue, _textAttributes));
					_displayedText = newValue;
				}
			}
		}

		/// <summary>
		/// Setting the attribute makes the next ShowRow use the new color. Setting TextColor
		/// recolors text already shown, and a redraw is requested only when the color changed. The
		/// constructor calls this after owner is set, which it needs.
		/// </summary>
		public virtual void UpdateTextColor()
		{
			NSColor color = owner.Selected ? NSColor.AlternateSelectedControlText : NSColor.ControlText;
			_textAttributes[NSStringAttributeKey.ForegroundColor] = color;
			if (color != this.TextColor)
			{
				this.TextColor = color;
				this.NeedsDisplay = true;
			}
		}
	}
}
