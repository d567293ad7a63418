/*
 * Lists the columns of result grids from a GridColumns collection, filtered by scope and by name
 * and sortable by clicking a header. Static fields carry the last chosen options to the next pane
 * that is built, while the instance copies drive this pane's filter. IDE events either filter
 * again at once or, for changed results, start the timer, whose tick stops it and reloads. Each
 * filter pass builds a new FilteredCols, binds it and sorts it in the current order.
 */
#pragma warning disable 0169, 0001
namespace SytaFen
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;

	public partial class GridColumnsPane : UserControl
	{
		public GridColumns ColumnInfos;
		/// <summary>
		/// Static so that a newly opened pane starts with the choices made in the last one; each
		/// handler writes both copies.
		/// </summary>
		public static bool   OnlyCurDocument = true;
		public static bool   OnlyFocusedGrid = false;
		/// <summary>
		/// 0 starts with, 1 contains, 2 regular expression, matching the three radio buttons.
		/// </summary>
		public static int    MatchMethod = 0;

		private bool IntOnlyCurDocument;
		private bool IntOnlyFocusedGrid;
		private int  IntMatchMethod;

		/// <summary>
		/// -1 means unsorted; sortDir is 1 or -1 and multiplies CompareTo to flip the order.
		/// </summary>
		private int sortCol = -1;
		private int sortDir = 1;

		private List<ColumnInfo>        FilteredCols = new List<ColumnInfo>();
		/// <summary>
		/// Set before the first RefreshData call, because RefreshData calls FilterColumns again and
		/// the flag stops that inner call from reloading once more.
		/// </summary>
		private Boolean Initialized;

		public GridColumnsPane()
		{
			this.InitializeComponent();

			columnsGrid.AutoGenerateColumns = false;

			// Copied before the Checked assignments below, which can fire the CheckedChanged
			// handlers and call FilterColumns.
			IntOnlyCurDocument = OnlyCurDocument;
			IntOnlyFocusedGrid = OnlyFocusedGrid;
			IntMatchMethod     = MatchMethod;

			chbCurDoc.Checked = OnlyCurDocument;
			chbFocusedGrid.Checked = OnlyFocusedGrid;
			rbStartWith.Checked = (MatchMethod == 0);
			rbContains.Checked = (MatchMethod == 1);
			rbRegularExpr.Checked = (MatchMethod == 2);

			ColumnInfos = new GridColumns();
			ColumnInfos.FocusedGridChanged += (sender, e) => { if (IntOnlyFocusedGrid) FilterColumns(); };
			EventHandler onActiveDocument = (sender, e) => { if (IntOnlyCurDocument) FilterColumns(); };
			// Results changes only start the timer, so changes that arrive before it fires lead to
			// a single reload.
			EventHandler onResults = (sender, e) => { timerRefresh.Start(); };
			SSMS_IDE.ActiveDocumentChanged += onActiveDocument;
			SSMS_IDE.DocumentResultsChanged += onResults;
			// The static events would keep a closed pane alive and at work.
			Disposed += (sender, e) => { SSMS_IDE.ActiveDocumentChanged -= onActiveDocument; SSMS_IDE.DocumentResultsChanged -= onResults; };

			// Returns early while Documents is null, leaving the list empty until an event calls
			// it again.
			FilterColumns();
		}

		public void RefreshData()
		{
			ColumnInfos.LoadGridInfo();
			FilterColumns();
			SortGridView();
		}

		/// <summary>
		/// Rebuilds FilteredCols from ColumnInfos by scope and name, and sorts it again in the
		/// current order.
		/// </summary>
		private void FilterColumns()
		{
			if (SSMS_IDE.Documents == null || ColumnInfos == null)
				return;

			if (!Initialized)
			{
				Initialized = true;
				RefreshData();
			}
			FilteredCols = new List<ColumnInfo>();

			// The Document column shows only when neither scope filter is on; Grid # hides when a
			// single grid is listed.
			columnsGrid.Columns[0].Visible = !IntOnlyFocusedGrid && !IntOnlyCurDocument;
			columnsGrid.Columns[1].Visible = !IntOnlyFocusedGrid;

			string name = edFilter.Text;
			Regex rex = null;
			// An invalid pattern leaves rex null, so in regex mode every column is filtered out
			// until the pattern parses.
			if ((name != "") && (IntMatchMethod == 2))
			{
				try
				{
					rex = new Regex(name);
				}
				catch (ArgumentException)
				{
					rex = null;
				}
			}

			for (int i = 0; i < ColumnInfos.Count; i++)
			{
				ColumnInfo colInfo = ColumnInfos[i];
				// The scope test comes first; a non-empty name then decides alone, and both
				// StartsWith and Contains are case-sensitive.
				Boolean AddColumn = ((!IntOnlyFocusedGrid || colInfo.Grid == ColumnInfos.FocusedGrid) && (!IntOnlyCurDocument || (colInfo.Document == SSMS_IDE.Documents.ActiveDocument)));

				if ((name != "") && (AddColumn))
				{
					switch (IntMatchMethod)
					{
						case 0:
							AddColumn = colInfo.ColumnName.StartsWith(name);
							break;
						case 1:
							AddColumn = colInfo.ColumnName.Contains(name);
							break;
						case 2:
							AddColumn = (rex != null) && rex.Match(colInfo.ColumnName).Success;
							break;
					}
				}

				if (AddColumn)
					FilteredCols.Add(colInfo);
			}
			gridColumnsBindingSource.DataSource = FilteredCols;
			SortGridView();
		}

		private void edFilterChanged(object sender, EventArgs e)
		{
			FilterColumns();
		}

		private void ChbFocusedGrid_CheckedChanged(object sender, EventArgs e)
		{
			IntOnlyFocusedGrid = chbFocusedGrid.Checked;
			OnlyFocusedGrid = IntOnlyFocusedGrid;
			FilterColumns();
		}

		private void RbStartWith_CheckedChanged(object sender, EventArgs e)
		{
			// Switching buttons fires for both the unchecked and the checked one; only the checked
			// one acts, so the filter runs once.
			if (!((RadioButton)sender).Checked)
				return;
			if (sender == rbStartWith)
				IntMatchMethod = 0;
			else if (sender == rbContains)
				IntMatchMethod = 1;
			else if (sender == rbRegularExpr)
				IntMatchMethod = 2;
			MatchMethod = IntMatchMethod;
			FilterColumns();
		}

		private void ChbCurDoc_CheckedChanged(object sender, EventArgs e)
		{
			IntOnlyCurDocument = chbCurDoc.Checked;
			OnlyCurDocument = IntOnlyCurDocument;
			FilterColumns();
		}

		/// <summary>
		/// Builds a fresh accessor each time, so SelectColumn uses the grid's current row count.
		/// </summary>
		private void ColumnsGrid_DoubleClick(object sender, EventArgs e)
		{
			if (columnsGrid.CurrentRow == null)
				return;
			ColumnInfo ci = (ColumnInfo)columnsGrid.CurrentRow.DataBoundItem;
			GridAccessor ga = new GridAccessor(ci.Grid);
			ga.SelectColumn(ci.ColumnIndex);
		}

		private void ColumnsGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
		{
			if (!IntOnlyFocusedGrid)
			{
				foreach (DataGridViewRow r in columnsGrid.Rows)
				{
					// Rows of even-numbered grids are tinted so adjacent grids stand apart;
					// skipped when only one grid is listed.
					if ((((ColumnInfo)r.DataBoundItem).GridIdx % 2) == 0)
						r.DefaultCellStyle.BackColor = Color.FromArgb(unchecked((int)0xFFF4FFF4));
				}
			}
		}

		/// <summary>
		/// sortCol follows display order, 0 Document through 4 Type; Nullable and Grid reach
		/// default, leaving order and glyph unchanged.
		/// </summary>
		private void SortGridView()
		{
			switch (sortCol)
			{
				case 0:
					FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => sortDir * r1.DocumentName.CompareTo(r2.DocumentName));
					break;
				case 1:
					FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => sortDir * r1.GridIndex.CompareTo(r2.GridIndex));
					break;
				case 2:
					FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => sortDir * r1.ColumnIndex.CompareTo(r2.ColumnIndex));
					break;
				case 3:
					FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => sortDir * r1.ColumnName.CompareTo(r2.ColumnName));
					break;
				case 4:
					FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => sortDir * r1.ColumnType.CompareTo(r2.ColumnType));
					break;
				default:
					return;
			}
			gridColumnsBindingSource.ResetBindings(false);
			columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = (sortDir == 1) ? SortOrder.Ascending : SortOrder.Descending;
		}

		/// <summary>
		/// Clicking cycles each column: ascending, then descending, then unsorted; unsorting
		/// filters again because the list was sorted in place.
		/// </summary>
		private void ColumnsGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (sortCol != e.ColumnIndex)
			{
				if (sortCol >= 0)
					columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = SortOrder.None;
				sortCol = e.ColumnIndex;
				sortDir = 1;
			}
			else if (sortDir == 1)
			{
				sortDir = -1;
			}
			else
			{ /* disable sorting */
				if (sortCol >= 0)
					columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = SortOrder.None;
				sortCol = -1;
				FilterColumns();
				return;
			}
			SortGridView();
		}

		private void TimerRefresh_Tick(object sender, EventArgs e)
		{
			timerRefresh.Stop();
			RefreshData();
		}
	}
}
