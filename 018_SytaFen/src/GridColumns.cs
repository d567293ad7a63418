/*
 * Builds a flat list of the columns shown in the result grids of the editor windows that
 * SSMS_IDE.Documents tracks, and serves that list as a five-column table through IGridDataCommand.
 * LoadGridInfo runs from the constructor and can be called again. It clears the list, walks each
 * tracked document's result containers, and adds one ColumnInfo per grid column. It also hooks
 * each grid's GotFocus so that FocusedGrid and FocusedGridChanged follow the grid last focused.
 * Readers ask for RowsCount and cell values, or call FetchRow repeatedly, which steps through the
 * list with the shared curRow cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SytaFen
{
    /// <summary>
    /// One row of the column list: where a grid column sits (document, grid, 1-based column
    /// position) and what LoadGridInfo read about it from the grid accessor and its schema table.
    /// </summary>
    public class ColumnInfo
    {
        /// <summary>
        /// Text key "document.grid", e.g. "2.3" for the third grid of the second document; when no
        /// document position was found it is just the grid number, e.g. "3".
        /// </summary>
        public string GridIndex { get; set; }
        /// <summary>
        /// The same grid number as an int, without the document prefix.
        /// </summary>
        public int GridIdx;
        public int ColumnIndex { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public bool Nullable { get; set; }
        public Control Grid { get; set; }
        /// <summary>
        /// The editor document the grid belongs to; DocumentName reads its active window caption,
        /// so it needs a document with an active window.
        /// </summary>
        public EnvDTE.Document Document;
        /// <summary>
        /// Takes the caption text before " - "; a caption without that separator is taken whole.
        /// </summary>
        public string DocumentName
        {
            get 
            { 
                string caption = Document.ActiveWindow.Caption;
                int dash = caption.IndexOf(" - ");
                // For a caption "abc - def - ghi" IndexOf finds the first separator at 3, giving
                // "abc".
                return dash < 0 ? caption : caption.Substring(0, dash);
            }
            // Assigned values are discarded; the name is always derived from the caption.
            set { }
        }
    }

    public class GridColumns : List<ColumnInfo>, IGridDataCommand
    {
        public event EventHandler FocusedGridChanged;
        public Control FocusedGrid;
        /// <summary>
        /// Cursor for FetchRow: index of the next list entry to hand out.
        /// </summary>
        long curRow;

        public GridColumns()
        {
            LoadGridInfo();
        }

        /// <summary>
        /// Exceptions raised by listeners are swallowed.
        /// </summary>
        private void OnGridGotFocus(object sender, EventArgs e)
        {
            try
            {
                FocusedGrid = (Control)sender;
                if (FocusedGridChanged != null)
                {
                    FocusedGridChanged(this, EventArgs.Empty);
                }
            }
            catch { }
        }

        public void LoadGridInfo()
        {
            // With no tracked document set, the method returns before Clear, so the list keeps
            // whatever it held.
            if (SSMS_IDE.Documents == null)
            {
                return;
            }

            Clear();
            curRow = 0;

            // EditorWindows pairs each activated document with its editor object; saDocuments
            // fills it as windows gain focus.
            foreach (System.Collections.Generic.KeyValuePair<EnvDTE.Document, object> p in SSMS_IDE.Documents.EditorWindows)
            {
                object obSsmsEditor = p.Value;
                string documentIndex = "";
                // Finds the document's 1-based position in its Documents collection by reference
                // comparison; that position prefixes GridIndex and stays empty if no item matches.
                for (int i = 1; i <= p.Key.Collection.Count; i++)
                {
                    if (p.Key.Collection.Item(i) == p.Key)
                    {
                        documentIndex = i.ToString() + ".";
                        break;
                    }
                }

                System.Collections.CollectionBase results = SSMS_IDE.ResultGridContainers(obSsmsEditor);
                if (results != null)
                {
                    // Grid numbers start at 1 for each document and advance only for containers
                    // that yielded a grid.
                    int gridIdx = 1;

                    foreach (object resultControl in results)
                    {
                        Control grid = (Control)Utils.REF.GetField(resultControl, "m_grid");
                        if (grid != null)
                        {
                            // The handler of an earlier load is removed first, so a grid keeps one
                            // however often this list reloads.
                            grid.GotFocus -= OnGridGotFocus;
                            grid.GotFocus += OnGridGotFocus;
                            GridAccessor gacc = new GridAccessor(grid);
                            // One entry per grid column: ColumnIndex is the 1-based position,
                            // while the name and type lookups use the 0-based i and row i of the
                            // schema table supplies AllowDBNull.
                            for (int i = 0; i < gacc.ColCount; i++)
                            {
                                ColumnInfo ci = new ColumnInfo();
                                ci.GridIdx = gridIdx;
                                ci.GridIndex = documentIndex + gridIdx.ToString();
                                ci.Grid = grid;
                                ci.ColumnIndex = i + 1;
                                ci.ColumnName = gacc.ColumnName(i);
                                ci.ColumnType = gacc.ColumnType(i);
                                ci.Nullable = (bool)gacc.SchemaTable.Rows[i]["AllowDBNull"];
                                ci.Document = p.Key;

                                Add(ci);
                            }
                            gridIdx++;
                        }
                    }
                }
            }
        }

        public int Command()
        {
            return 0;
        }

        /// <summary>
        /// Matches the five cases of ColumnName, ColumnType and GetCellValue.
        /// </summary>
        public int ColumnsCount()
        {
            return 5;
        }

        public long RowsCount()
        {
            return Count;
        }

        public string ColumnName(int colIndex)
        {
            switch (colIndex) 
            {
                case 0: return "Grid Number";
                case 1: return "Column Number";
                case 2: return "Column Name";
                case 3: return "Data Type";
                case 4: return "Nullable";
                default: return "";
            }
        }

        public string ColumnType(int colIndex)
        {
            switch (colIndex)
            {
                case 0: return "nvarchar(128)";
                case 1: return "int";
                case 2: return "nvarchar(128)";
                case 3: return "nvarchar(128)";
                case 4: return "bit";
                default: return "";
            }
        }

        public object GetCellValue(long row, int col)
        {
            // row is a zero-based index into this list; GridIndex ("document.grid") is text.
            ColumnInfo ci = this[(int)row];

            switch (col) 
            {
                case 0: return ci.GridIndex;
                case 1: return ci.ColumnIndex;
                case 2: return ci.ColumnName;
                case 3: return ci.ColumnType;
                case 4: return ci.Nullable;
                default: return "";
            }
        }

        public string GetCellData(long row, int col)
        {
            // Values come back as text, so Nullable reads "True" or "False" and ColumnIndex comes
            // back as digits.
            return GetCellValue(row, col).ToString();
        }

        /// <summary>
        /// Each call consumes the next list entry; LoadGridInfo starts them again, and so does a
        /// fetch past the last entry.
        /// </summary>
        public void FetchRow(IntPtr fo)
        {
            if (curRow >= Count) curRow = 0;
            GridDataCommand.RowToBuffer(fo, ColumnsCount(), (int c) => 
            {
                return GetCellValue(curRow, c);
            });

            curRow++;
        }
    }
}
