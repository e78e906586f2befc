/*
 * Shows alert log entries in a four-column NSTableView that the user can sort. The nested delegate
 * owns the row list. The data source reads the row count from that delegate and, when sort
 * descriptors change, has it reorder the rows before reloading. Each row builds one text field per
 * column up front, keyed by the same string used as the column identifier and sort key, so
 * supplying a cell is a dictionary lookup. LoadAlertsAsync fills the rows, then sets a descending
 * sort on the first column's key, which runs that same sort path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using Foundation;

using AppShell;
using App.StringTables;
using TraceWindows;
using Seldevel.Alerts;
using Collector;
using e;

namespace HubServer
{
	public class AlertLogViewController : NSViewController
	{
		/// <summary>
		/// Created only in LoadAlertsAsync, so CancelLoad must not run before a load has started,
		/// or it dereferences null.
		/// </summary>
		CancellationTokenSource cancellation;

		public NSTableView TableView { get; private set; }

		public ActionBarPanel ActionBar { get; set; }

		public AlertLogViewController()
		{
			BuildTable();
		}

		void BuildTable()
		{
			TableView = new NSTableView();
			// Each column title also serves as its identifier and its sort key, and it must match
			// the keys used in AlertRowView.BuildCells and GetSortKey.
			AlertColumn.CreateDefaultColumns().ForEach(AddColumn);
			TableView.Delegate = new AlertTableDelegate();
			TableView.DataSource = new AlertTableDataSource();
			TableView.UsesAlternatingRowBackgroundColors = true;
			TableView.AllowsMultipleSelection = true;
		}

		public async Task LoadAlertsAsync()
		{
			cancellation = new CancellationTokenSource();
			AlertLogSnapshot snapshot = await AlertLogSnapshot.A(AppDelegate.C(), AppDelegate.B());

			var tableDelegate = (AlertTableDelegate)TableView.Delegate;
			// ToList forces the lazy Select to run; without it AddRow would never be called and
			// the table would stay empty.
			snapshot.A().Select(tableDelegate.AddRow).ToList();

			TableView.ReloadData();
			// Setting SortDescriptors makes AppKit call SortDescriptorsChanged on the data source,
			// which sorts the rows and reloads again.
			TableView.SortDescriptors = new[] { new NSSortDescriptor(StringCache.CachedString917(), false) };
		}

		void AddColumn(AlertColumn column)
		{
			// The prototype starts ascending; clicking the header flips it, and the flipped
			// descriptor reaches SortDescriptorsChanged.
			var sortDescriptor = new NSSortDescriptor(column.Title, true);
			var tableColumn = new NSTableColumn(column.Title);
			tableColumn.HeaderCell.StringValue = column.Title;
			tableColumn.Width = column.Width;
			tableColumn.SortDescriptorPrototype = sortDescriptor;
			TableView.AddColumn(tableColumn);
		}

		public void RefreshActions()
		{
			ActionBar.d();
		}

		public void CancelLoad()
		{
			cancellation.Cancel();
		}

		class AlertTableDelegate : NSTableViewDelegate
		{
			const string CellIdentifier = "alertEventTableCell";

			List<AlertRowView> rows = new List<AlertRowView>();

			public List<AlertRowView> Rows => rows;

			public AlertRowView AddRow(AlertLogEntryModel entry)
			{
				var row = new AlertRowView(entry);
				rows.Add(row);
				return row;
			}

			public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// An index past the end of the row list gets no view.
				if (rows.Count <= row)
				{
					return null;
				}

				AlertRowView rowView = rows[(int)row];
				// The column identifier equals the column title, which is a key in the row's cell
				// dictionary. An unknown identifier makes GetCell throw KeyNotFoundException.
				return rowView.GetCell(tableColumn.Identifier);
			}

			IComparable GetSortKey(AlertRowView row, string key)
			{
				AlertLogEntryModel entry = row.Entry;

				// Each key is matched against a column title. The condition state is compared by
				// its string form, so it sorts alphabetically. Any other key throws.
				if (key == StringCache.CachedString917())
					return entry.Timestamp;
				if (key == StringCache.CachedString918())
					return entry.HostName;
				if (key == StringCache.bB())
					return entry.Description;
				if (key == StringCache.CachedString919())
					return entry.ConditionState.ToString();

				throw new Exception(StringCache.CachedString775());
			}

			public void SortRows(NSSortDescriptor descriptor)
			{
				// OrderBy is stable, so rows with equal keys keep their previous relative order.
				// The list is replaced rather than sorted in place.
				if (descriptor.Ascending)
				{
					rows = Rows.OrderBy(row => GetSortKey(row, descriptor.Key)).ToList();
					return;
				}

				rows = Rows.OrderByDescending(row => GetSortKey(row, descriptor.Key)).ToList();
			}
		}

		class AlertRowView
		{
			/// <summary>
			/// Built once, from the culture in effect at first use: short date pattern, then a
			/// separator, then short time pattern.
			/// </summary>
			static readonly string DateTimeFormat = string.Concat(
				CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
				StringCache.aq(),
				CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

			readonly Dictionary<string, NSView> cells = new Dictionary<string, NSView>();

			public AlertLogEntryModel Entry { get; private set; }

			public AlertRowView(AlertLogEntryModel entry)
			{
				Entry = entry;
				BuildCells();
			}

			public void BuildCells()
			{
				// Each pair holds a cell identifier, which is also a column title, and that cell's
				// display text.
				string[][] values = new string[][]
				{
					new string[] { StringCache.CachedString917(), Entry.Timestamp.ToString(DateTimeFormat) },
					new string[] { StringCache.CachedString918(), Entry.HostName },
					new string[] { StringCache.bB(), Entry.Description },
					new string[] { StringCache.CachedString919(), Entry.ConditionState.ToString() }
				};

				foreach (string[] value in values)
				{
					string identifier = value[0];
					NSTextField field = CreateTextField(identifier);
					field.StringValue = value[1];
					// The indexer overwrites any earlier entry, so a duplicate identifier keeps
					// only the last field.
					cells[identifier] = field;
				}
			}

			public NSView GetCell(string identifier)
			{
				return cells[identifier];
			}

			NSTextField CreateTextField(string identifier)
			{
				return new NSTextField
				{
					Identifier = identifier,
					LineBreakMode = NSLineBreakMode.TruncatingTail,
					Bordered = false,
					Selectable = false,
					Editable = false,
					BackgroundColor = NSColor.Clear
				};
			}
		}

		class AlertColumn
		{
			public const string TimestampColumn = "Timestamp";
			public const string TargetColumn = "Target";
			public const string DescriptionColumn = "Description";
			public const string TriggerColumn = "Trigger";

			public string Title { get; private set; }

			public float Width { get; private set; }

			/// <summary>
			/// The default width of 1 is only a fallback; every default column passes an explicit
			/// width.
			/// </summary>
			public AlertColumn(string title, float width = 1f)
			{
				Title = title;
				Width = width;
			}

			public static List<AlertColumn> CreateDefaultColumns()
			{
				return new List<AlertColumn>
				{
					new AlertColumn(StringCache.CachedString917(), 130f),
					new AlertColumn(StringCache.CachedString918(), 130f),
					new AlertColumn(StringCache.bB(), 200f),
					new AlertColumn(StringCache.CachedString919(), 130f)
				};
			}
		}

		class AlertTableDataSource : NSTableViewDataSource
		{
			public override nint GetRowCount(NSTableView tableView)
			{
				// The count comes from the delegate's list, so the table's delegate must be an
				// AlertTableDelegate.
				return ((AlertTableDelegate)tableView.Delegate).Rows.Count;
			}

			public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
			{
				List<NSSortDescriptor> descriptors;

				// When the number of descriptors changed, only the new ones are kept. For example,
				// old [Timestamp asc] and new [Target desc, Timestamp asc] share Timestamp asc,
				// leaving [Target desc]. Equality is as NSSortDescriptor defines it.
				if (oldDescriptors != null && oldDescriptors.Any() && oldDescriptors.Length != tableView.SortDescriptors.Length)
				{
					IEnumerable<NSSortDescriptor> shared = tableView.SortDescriptors.Intersect(oldDescriptors);
					descriptors = new List<NSSortDescriptor>();
					foreach (NSSortDescriptor descriptor in tableView.SortDescriptors)
					{
						if (!shared.Contains(descriptor))
						{
							descriptors.Add(descriptor);
						}
					}
				}
				else
				{
					descriptors = tableView.SortDescriptors.ToList();
				}

				// Only the first remaining descriptor decides the order, and any later ones are
				// ignored. First throws if the list is empty.
				NSSortDescriptor first = descriptors.First();
				((AlertTableDelegate)tableView.Delegate).SortRows(first);
				tableView.ReloadData();
			}
		}
	}
}
