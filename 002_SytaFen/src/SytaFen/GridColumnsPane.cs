/*
 * Lists the columns of result grids, narrows them by scope and by a name filter, and shows them in
 * a sortable grid. Filter choices are kept in static fields so each new pane starts with the last
 * settings, and in instance copies that the filtering reads. Check boxes, radio buttons, the
 * filter box, focused-grid and active-document changes all lead to FilterColumns, which rebuilds
 * FilteredCols, binds it and calls SortGridView. Result changes go through a timer to RefreshData,
 * which reloads ColumnInfos before filtering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SytaFen
{
    public partial class GridColumnsPane : UserControl
    {
        public GridColumns ColumnInfos;

        /// <summary>
        /// Static, so every pane shares it and the next pane opens with the value the user last
        /// chose; the Int copy below is what this pane filters by.
        /// </summary>
        public static bool OnlyCurDocument = true;
        private bool IntOnlyCurDocument;

        public static bool OnlyFocusedGrid = false;
        private bool IntOnlyFocusedGrid;

        /// <summary>
        /// 0 starts with, 1 contains, 2 regular expression; the constructor and the radio handler
        /// both rely on these three values.
        /// </summary>
        public static int MatchMethod = 0;
        private int IntMatchMethod;

        private List<ColumnInfo> FilteredCols = new List<ColumnInfo>();

        private bool Initialized;

        /// <summary>
        /// sortCol is a grid column index, with -1 meaning unsorted; sortDir is 1 for ascending or
        /// -1 for descending and multiplies each comparison.
        /// </summary>
        private int sortCol = -1, sortDir = 1;

        public GridColumnsPane()
        {
            InitializeComponent();
            columnsGrid.AutoGenerateColumns = false;

            IntOnlyCurDocument = OnlyCurDocument;
            IntOnlyFocusedGrid = OnlyFocusedGrid;
            IntMatchMethod = MatchMethod;

            chbCurDoc.Checked = OnlyCurDocument;
            chbFocusedGrid.Checked = OnlyFocusedGrid;

            // Exactly one comparison is true for 0, 1 or 2, so exactly one button ends up checked.
            rbStartWith.Checked = MatchMethod == 0;
            rbContains.Checked = MatchMethod == 1;
            rbRegularExpr.Checked = MatchMethod == 2;


            ColumnInfos = new GridColumns();

            // Reacts only while the pane is limited to the focused grid, since otherwise the
            // visible list does not depend on which grid has focus.
            ColumnInfos.FocusedGridChanged += (sender, e) =>
            {
                if (IntOnlyFocusedGrid)
                {
                    FilterColumns();
                }
            };

            EventHandler documentChanged = (sender, e) =>
            {
                if (IntOnlyCurDocument)
                {
                    FilterColumns();
                }
            };
            SSMS_IDE.ActiveDocumentChanged += documentChanged;

            // Results can change in bursts; starting an already running timer does not push its
            // tick back, so further changes fold into the one pending reload.
            EventHandler resultsChanged = (sender, e) =>
            {
                timerRefresh.Start();
            };
            SSMS_IDE.DocumentResultsChanged += resultsChanged;

            // The static events let a closed pane go.
            Disposed += (sender, e) =>
            {
                SSMS_IDE.ActiveDocumentChanged -= documentChanged;
                SSMS_IDE.DocumentResultsChanged -= resultsChanged;
            };

            // Does nothing until SSMS_IDE.Documents exists; the first call that gets past that
            // check loads the data.
            FilterColumns();
        }

        /// <summary>
        /// Order matters: the reload replaces ColumnInfos' content, the filter rebuilds
        /// FilteredCols from it, and the sort reapplies the chosen header order.
        /// </summary>
        public void RefreshData()
        {
            ColumnInfos.LoadGridInfo();
            FilterColumns();
            SortGridView();
        }

        private void FilterColumns()
        {
            if (SSMS_IDE.Documents == null)
            {
                return;
            }

            // The flag is set before RefreshData because RefreshData calls back into this method,
            // and the flag stops that nested call from reloading again.
            if (!Initialized)
            {
                Initialized = true;
                RefreshData();
            }

            FilteredCols = new List<ColumnInfo>();

            // The Document column is shown only when rows may come from several documents, and the
            // Grid # column only when rows may come from several grids.
            columnsGrid.Columns[0].Visible = !IntOnlyFocusedGrid && !IntOnlyCurDocument;
            columnsGrid.Columns[1].Visible = !IntOnlyFocusedGrid;

            string f = edFilter.Text;
            Regex rx = null;
            if (f != "" && IntMatchMethod == 2)
            {
                try
                {
                    rx = new Regex(f);
                }
                catch (ArgumentException)
                {
                    // A pattern that is not yet valid, such as an unclosed bracket while typing,
                    // leaves the list that is already bound unchanged.
                    return;
                }
            }

            for (int i = 0; i < ColumnInfos.Count; i++)
            {
                ColumnInfo ci = ColumnInfos[i];
                // Scope test: a disabled limit passes every row, so with both boxes unchecked
                // every loaded column passes before the name test.
                bool match = (!IntOnlyFocusedGrid || ci.Grid == ColumnInfos.FocusedGrid) && (!IntOnlyCurDocument || ci.Document == SSMS_IDE.Documents.ActiveDocument);

                // An empty filter skips the name test, so only the scope limits apply.
                if (f != "")
                {
                    switch (IntMatchMethod)
                    {
                        case 0:
                            match = match && ci.ColumnName.StartsWith(f);
                            break;
                        case 1:
                            match = match && ci.ColumnName.Contains(f);
                            break;
                        case 2:
                            match = match && rx.Match(ci.ColumnName).Success;
                            break;
                    }
                }

                if (match)
                {
                    FilteredCols.Add(ci);
                }
            }

            // A new list is bound on every filter pass, and sorted again in the current order.
            gridColumnsBindingSource.DataSource = FilteredCols;
            // With sortCol at -1 this returns at once and the rows keep the order of ColumnInfos.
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
            // All three radio buttons share this handler, so the sender decides the method; the
            // button losing the check fires it too and is skipped.
            if (!((RadioButton)sender).Checked)
                return;
            if (sender == rbStartWith)
            {
                IntMatchMethod = 0;
            }
            else if (sender == rbContains)
            {
                IntMatchMethod = 1;
            }
            else if (sender == rbRegularExpr)
            {
                IntMatchMethod = 2;
            }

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
        /// Selects the double-clicked column in the grid it came from, through a GridAccessor on
        /// ci.Grid.
        /// </summary>
        private void ColumnsGrid_DoubleClick(object sender, EventArgs e)
        {
            if (columnsGrid.CurrentRow == null)
            {
                return;
            }
            ColumnInfo ci = (ColumnInfo)columnsGrid.CurrentRow.DataBoundItem;
            GridAccessor gr = new GridAccessor(ci.Grid);
            gr.SelectColumn(ci.ColumnIndex);
        }

        /// <summary>
        /// Runs after each binding; when rows from several grids are shown, those whose GridIdx is
        /// even get a tinted background, so neighbouring grids stand apart.
        /// </summary>
        private void ColumnsGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (!IntOnlyFocusedGrid)
            {
                foreach (DataGridViewRow r in columnsGrid.Rows)
                {
                    ColumnInfo ci = (ColumnInfo)r.DataBoundItem;
                    if (ci.GridIdx % 2 == 0)
                    {
                        r.DefaultCellStyle.BackColor = Color.FromArgb(unchecked((int)0xfff4fff4));
                    }
                }
            }
        }

        /// <summary>
        /// Sorts FilteredCols in place and, because the bound list is the same object,
        /// ResetBindings is needed for the grid to show the new order.
        /// </summary>
        private void SortGridView()
        {
            switch (sortCol)
            {
                case 0:
                    FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => { return sortDir * r1.DocumentName.CompareTo(r2.DocumentName); });
                    break;
                case 1:
                    FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => { return sortDir * r1.GridIndex.CompareTo(r2.GridIndex); });
                    break;
                case 2:
                    FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => { return sortDir * r1.ColumnIndex.CompareTo(r2.ColumnIndex); });
                    break;
                case 3:
                    FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => { return sortDir * r1.ColumnName.CompareTo(r2.ColumnName); });
                    break;
                case 4:
                    FilteredCols.Sort((ColumnInfo r1, ColumnInfo r2) => { return sortDir * r1.ColumnType.CompareTo(r2.ColumnType); });
                    break;
                // Unsorted (-1) and columns with no comparison here, Nullable and the hidden Grid
                // column, leave the list and glyphs untouched.
                default:
                    return;
            }
            gridColumnsBindingSource.ResetBindings(false);

            columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = sortDir == 1 ? SortOrder.Ascending : SortOrder.Descending;
        }

        /// <summary>
        /// Each header cycles through three states: a new column sorts ascending, a second click
        /// sorts descending, and a third clears the sort. For example, clicking Column Name three
        /// times gives A-Z, Z-A, then the loaded order again.
        /// </summary>
        private void ColumnsGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (sortCol != e.ColumnIndex)
            {
                if (sortCol >= 0)
                {
                    columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = SortOrder.None;
                }
                sortCol = e.ColumnIndex;
                sortDir = 1;
                SortGridView();
            }
            else
            {
                if (sortDir == 1)
                {
                    sortDir = -1;
                    SortGridView();
                }
                else
                {
                    if (sortCol >= 0)
                    {
                        columnsGrid.Columns[sortCol].HeaderCell.SortGlyphDirection = SortOrder.None;
                    }
                    sortCol = -1;
                    // A plain list has no stored unsorted order, so the filter is run again to
                    // rebuild FilteredCols in ColumnInfos order.
                    FilterColumns();
                }
            }
        }

        /// <summary>
        /// Stopping first makes each Start lead to exactly one reload.
        /// </summary>
        private void TimerRefresh_Tick(object sender, EventArgs e)
        {
            timerRefresh.Stop();
            RefreshData();
        }
    }
}
