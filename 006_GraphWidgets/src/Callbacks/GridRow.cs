/*
 * A table row view that owns one ColumnCell per column and picks the cell subclass from the type
 * of the column definition. The constructor creates every cell up front in column order, so an
 * index into the Cells list equals the model column index. ViewAtColumn maps each table column
 * through the ColumnIndexMapper delegate before it looks up the cell. RefreshCells pushes a
 * TraceRow into every cell. Selection changes recolor the cell text, and button-cell clicks are
 * passed on to AddSelectionChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using AppShell;
using App.StringTables;
using CoreGraphics;
using GraphWidgets;
using Seldevel.Model;
using Seldevel.Settings;
using a;
using c;
using e;
using D;
using Apple.Interop;

namespace Callbacks
{
	public class GridRow : NSTableRowView
	{
		private float _height;
		private Action<GridRow> _eventRowNeedsUpdated;
		private LatencyGridCell _primaryCell;
		private ColumnCell _secondaryCell;
		private ButtonCell _buttonCell;
		private ColumnCell _namedCell2;
		private ColumnCell _magnetoCell;
		private ColumnCell _namedCell3;
		private ColumnCell _namedCell4;
		private ColumnCell _namedCell5;
		private ColumnCell _namedCell6;
		private ColumnCell _namedCell7;
		private ColumnCell _namedCell8;
		private ColumnCell _namedCell9;
		private ColumnCell _namedCell10;
		private ColumnCell _namedCell11;
		private GraphCell _graphCell;
		private TraceRow _pingSample;
		protected ColumnSet columnSet;
		private ColumnIndexMapper columnIndexMapper;
		protected GridType gridType;
		private ItemOrderComparer _itemOrderComparer;
		public readonly DisplaySettings displaySettings;
		/// <summary>
		/// Indexed by model column; CreateCell inserts each new cell at its column position.
		/// </summary>
		private List<ColumnCell> _row_fields = new();

		public float RowHeight() { return _height; }
		protected void SetRowHeight(float j) { _height = j; }
		public List<ColumnCell> Cells() { return _row_fields; }
		/// <summary>
		/// Subscribers receive this row when its button cell is clicked, through NeedsUpdate.
		/// </summary>
		public void AddSelectionChanged(Action<GridRow> j) { _eventRowNeedsUpdated += j; }
		public void RemoveSelectionChanged(Action<GridRow> j) { _eventRowNeedsUpdated -= j; }

		public LatencyGridCell PrimaryCellAccessor()
		{
			return _primaryCell;
		}

		protected void SetPrimaryCell(LatencyGridCell v)
		{
			_primaryCell = v;
		}

		public ColumnCell SecondaryCell()
		{
			return _secondaryCell;
		}

		protected void SetSecondaryCell(ColumnCell v)
		{
			_secondaryCell = v;
		}

		public ButtonCell ButtonCellAccessor()
		{
			return _buttonCell;
		}

		protected void SetButtonCell(ButtonCell v)
		{
			_buttonCell = v;
		}

		public ColumnCell NamedCell2()
		{
			return _namedCell2;
		}

		protected void SetNamedCell2(ColumnCell v)
		{
			_namedCell2 = v;
		}

		public ColumnCell MagnetoCell()
		{
			return _magnetoCell;
		}

		protected void SetMagnetoCell(ColumnCell v)
		{
			_magnetoCell = v;
		}

		public ColumnCell NamedCell3()
		{
			return _namedCell3;
		}

		protected void SetNamedCell3(ColumnCell v)
		{
			_namedCell3 = v;
		}

		public ColumnCell NamedCell4()
		{
			return _namedCell4;
		}

		protected void SetNamedCell4(ColumnCell v)
		{
			_namedCell4 = v;
		}

		public ColumnCell NamedCell5()
		{
			return _namedCell5;
		}

		protected void SetNamedCell5(ColumnCell v)
		{
			_namedCell5 = v;
		}

		public ColumnCell NamedCell6()
		{
			return _namedCell6;
		}

		protected void SetNamedCell6(ColumnCell v)
		{
			_namedCell6 = v;
		}

		public ColumnCell NamedCell7()
		{
			return _namedCell7;
		}

		protected void SetNamedCell7(ColumnCell v)
		{
			_namedCell7 = v;
		}

		public ColumnCell NamedCell8()
		{
			return _namedCell8;
		}

		protected void SetNamedCell8(ColumnCell v)
		{
			_namedCell8 = v;
		}

		public ColumnCell NamedCell9()
		{
			return _namedCell9;
		}

		protected void SetNamedCell9(ColumnCell v)
		{
			_namedCell9 = v;
		}

		public ColumnCell NamedCell10()
		{
			return _namedCell10;
		}

		protected void SetNamedCell10(ColumnCell v)
		{
			_namedCell10 = v;
		}

		public ColumnCell NamedCell11()
		{
			return _namedCell11;
		}

		protected void SetNamedCell11(ColumnCell v)
		{
			_namedCell11 = v;
		}

		public GraphCell GraphCellAccessor()
		{
			return _graphCell;
		}

		protected void SetGraphCell(GraphCell v)
		{
			_graphCell = v;
		}

		public TraceRow RowItem()
		{
			return _pingSample;
		}

		protected void SetRowItem(TraceRow v)
		{
			_pingSample = v;
		}

		public GridRow(GridType type, DisplaySettings settings, ColumnSet columns, ColumnIndexMapper indexMapper, ItemOrderComparer comparer)
		{
			displaySettings = settings;
			_itemOrderComparer = comparer;
			gridType = type;
			columnSet = columns;
			columnIndexMapper = indexMapper;

			// Detail rows are 19 points, one more than the 18-point cell height; only Detail grids
			// get the line stroked in DrawBackground.
			SetRowHeight((gridType == GridType.Detail) ? (ColumnCell.RowHeight + 1) : ColumnCell.RowHeight);

			// Creating cells in order 0..Count-1 makes each Insert append, so a cell's list
			// position matches its column index.
			for (int x = 0; x < columns.Count; x++)
			{
				CreateCell(x);
			}
		}

		public override bool Selected
		{
			get
			{
				return base.Selected;
			}
			set
			{
				// Acting only on a real change avoids recoloring every cell when the same value is
				// assigned again.
				if (base.Selected != value)
				{
					base.Selected = value;
					RefreshCellText();
					NeedsDisplay = true;
				}
			}
		}

		/// <summary>
		/// Returns the existing cell when one is stored at that index, so ViewAtColumn can call
		/// this repeatedly without building new views.
		/// </summary>
		public virtual ColumnCell CreateCell(int column)
		{
			ColumnCell v = Cells().ElementAtOrDefault(column);

			if (v != null) return v;

			ColumnDef columnDef = columnSet[column];

			// Graph, IP and button columns get their own cell subclasses, each stored in its own
			// field. Any other definition becomes a plain ColumnCell that is matched by name.
			if (columnDef is GraphColumnDef)
			{
				GraphCell graphCell;
				SetGraphCell(graphCell = new GraphCell(gridType, this, columnDef));
				v = graphCell;
			}
			else if (columnDef is IpColumnDef)
			{
				LatencyGridCell latencyCell;
				SetPrimaryCell(latencyCell = new LatencyGridCell(gridType, this, columnDef));
				v = latencyCell;
			}
			else if (columnDef is ButtonColumnDef)
			{
				ButtonCell buttonCell;
				SetButtonCell(buttonCell = new ButtonCell(gridType, this, columnDef));
				v = buttonCell;
				// Button clicks are passed to this row's subscribers through NeedsUpdate.
				ButtonCellAccessor().AddOnClicked(NeedsUpdate);
			}
			else
			{
				v = new ColumnCell(this, columnDef);
				String name = columnDef.Name;
				// Names are compared by string equality against the cached column names. A column
				// that matches none of them still gets a cell in Cells; it is just not stored in a
				// named field.
				if (name == StringCache.ColumnName1())
				{
					SetSecondaryCell(v);
				}
				else if (name == StringCache.ColumnName2())
				{
					SetNamedCell2(v);
				}
				else if (name == StringCache.ColumnName3())
				{
					SetNamedCell3(v);
				}
				else if (name == StringCache.ColumnName4())
				{
					SetNamedCell4(v);
				}
				else if (name == StringCache.ColumnName5())
				{
					SetNamedCell5(v);
				}
				else if (name == StringCache.ColumnName6())
				{
					SetNamedCell6(v);
				}
				else if (name == StringCache.ColumnName7())
				{
					SetNamedCell7(v);
				}
				else if (name == StringCache.ColumnName8())
				{
					SetNamedCell8(v);
				}
				else if (name == StringCache.ColumnName9())
				{
					SetNamedCell9(v);
				}
				else if (name == StringCache.ColumnName10())
				{
					SetNamedCell10(v);
				}
				else if (name == StringCache.ColumnName11())
				{
					SetNamedCell11(v);
				}
				else if (name == StringCache.MagnetoColumnName())
				{
					// Waits synchronously for the controller's async check. When that check is
					// false, the cell is still added to Cells, but MagnetoCell is not set.
					if (AppDelegate.GetController().IsMagnetoEnabledAsync().Result) { SetMagnetoCell(v); }
				}
			}
			// A cell created after RefreshCells has assigned a row shows that row at once instead
			// of staying blank.
			if (RowItem() != null) { v.ShowRow(RowItem()); }
			Cells().Insert(column, v);
			return v;
		}

		/// <summary>
		/// Stores the row first, so cells that CreateCell builds later also pick it up.
		/// </summary>
		public virtual void RefreshCells(TraceRow pingSample)
		{
			this.SetRowItem(pingSample);
			foreach (ColumnCell cell in Cells())
			{
				cell.ShowRow(RowItem());
			}
		}

		/// <summary>
		/// Converts a table column to a model column. For example, if the mapper returns 3 for 0,
		/// asking for column 0 yields the cell for model column 3.
		/// </summary>
		public override NSView ViewAtColumn(nint colum)
		{
			return CreateCell(columnIndexMapper((int)colum));
		}

		public override void DrawBackground(CoreGraphics.CGRect bounds)
		{
			// Fills the whole row with the control background before any selection is drawn.
			CoreGraphics.CGContext thisContext = NSGraphicsContext.CurrentContext.GraphicsPort;
			thisContext.SetFillColor(NSColor.ControlBackground.CGColor);
			thisContext.FillRect(this.Bounds);

			// Detail grids also stroke a 2-point line across the full width at y = Bounds.Height.
			if (gridType == GridType.Detail)
			{
				thisContext.MoveTo(0, this.Bounds.Height);
				thisContext.AddLineToPoint(this.Bounds.Width, this.Bounds.Height);
				thisContext.SetStrokeColor(ColorExtensions.ToCGColor(DisplayPreferences.MakeColor(0f, 0f, 0.72f, 1f)));
				thisContext.SetLineWidth(2);
				thisContext.StrokePath();
			}
		}

		public override void DrawSelection(CoreGraphics.CGRect bounds)
		{
			CoreGraphics.CGContext thisContext = NSGraphicsContext.CurrentContext.GraphicsPort;
			// A selected row gets the strong highlight only while its window is key and the
			// secondary highlight otherwise. Unselected rows repaint the plain background.
			NSColor color = Selected ? (Window.IsKeyWindow ? NSColor.AlternateSelectedControl : NSColor.SecondarySelectedControl) : NSColor.ControlBackground;
			thisContext.SetFillColor(color.CGColor);
			CoreGraphics.CGRect rect = this.Bounds;
			// Only the first 18 points are filled, so in a 19-point Detail row the last point
			// shows what DrawBackground painted.
			rect.Height = ColumnCell.RowHeight;
			thisContext.FillRect(rect);
		}

		public void RefreshCellText()
		{
			foreach (ColumnCell cell in Cells())
			{
				cell.UpdateTextColor();
			}
		}

		private void NeedsUpdate(GridRow rowView)
		{
			_eventRowNeedsUpdated?.Invoke(rowView);
		}

		/// <summary>
		/// Maps a column index from the table view to an index into columnSet and Cells.
		/// </summary>
		public delegate int ColumnIndexMapper(int column);
	}
}
