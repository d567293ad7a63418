using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using SytaFen.Dbm;
using SytaFen.Utils;

namespace SytaFen
{
	public class ColumnInfo
	{
		public Document Document;
		public int GridIdx;

		public string GridIndex { get; set; }
		public int ColumnIndex { get; set; }
		public string ColumnName { get; set; }
		public string ColumnType { get; set; }
		public bool Nullable { get; set; }
		public Control Grid { get; set; }
		public string DocumentName 
		{
			get 
			{
				string c = Document.ActiveWindow.Caption;
				// The name is the window caption up to the first " - "; a caption without it is
				// taken whole.
				int dash = c.IndexOf(" - ");
				return dash < 0 ? c : c.Substring(0, dash);
			}
			set { }
		}
	}

	public class GridColumns : List<ColumnInfo>, IGridDataCommand
	{
		public event EventHandler FocusedGridChanged;

		long curRow = 0;
		public Control FocusedGrid;

		public GridColumns()
		{
			LoadGridInfo();
		}

		private void OnGridGotFocus(object sender, EventArgs e)
		{
			try
			{
				FocusedGrid = (Control)sender;
				if (this.FocusedGridChanged != null) this.FocusedGridChanged(this, EventArgs.Empty);
			}
			catch
			{
	
			}
		}

		public void LoadGridInfo()
		{
			// With no documents the current list is kept as it is.
			if (SSMS_IDE.Documents==null) return;
			Clear();
			curRow = 0;
			foreach (var docEditor in SSMS_IDE.Documents.EditorWindows)
			{
				object w = docEditor.Value;
				string wnd = "";
				// The following code obtains the index of a given document in a tab page

				for (int n = 1; n<=docEditor.Key.Collection.Count; n++)
				{
					// Collection items are numbered from 1, so the first document is "1.".
					if (docEditor.Key.Collection.Item(n)  == docEditor.Key)
					{
						wnd = n.ToString() + ".";
						break;
					}
				}
				var gridCont = SSMS_IDE.ResultGridContainers(w);

				if (gridCont!= null)
				{
					
					int c = 1;
					foreach (object gridContainer in gridCont)
					{
						Control grid = (Control)REF.GetField(gridContainer, "m_grid");


						if (grid != null)
						{
							// The handler of an earlier reload is taken off first, so one grid keeps
							// one handler.
							grid.GotFocus -= OnGridGotFocus;
							grid.GotFocus += OnGridGotFocus;

							GridAccessor g = new GridAccessor(grid);
							
							

							for (int n = 0; n < g.ColCount; n++)
							{
								ColumnInfo ci = new ColumnInfo();
								ci.GridIdx = c;
								// Grid numbers restart at 1 in each window and are prefixed with
								// the window position, for example "2.3".
								ci.GridIndex = wnd + c.ToString();
								ci.Grid = grid;
								ci.ColumnIndex = n + 1;
								ci.ColumnName = g.ColumnName(n);
								ci.ColumnType = g.ColumnType(n);
								// Nullable is read from the schema's AllowDBNull column.
								ci.Nullable = (bool)g.SchemaTable.Rows[n]["AllowDBNull"];
								ci.Document = docEditor.Key;
								Add(ci);
							}
							c++;
						}
					}
				}
			}
		}

		public int Command()
		{
			return 0;
		}

		public int ColumnsCount()
		{
			// Always the five columns named in ColumnName and ColumnType.
			return 5;
		}

		public long RowsCount()
		{
			return this.Count;
		}

		public string ColumnName(int colIndex)
		{
			switch (colIndex)
			{
				case 0:
					return "Grid Number";
				case 1:
					return "Column Number";
				case 2:
					return "Column Name";
				case 3:
					return "Data Type";
				case 4:
					return "Nullable";
				default:
					return "";
			}
		}

		public string ColumnType(int colIndex)
		{
			switch (colIndex)
			{
				case 0:
					return "nvarchar(128)";
				case 1:
					return "int";
				case 2:
					return "nvarchar(128)";
				case 3:
					return "nvarchar(128)";
				case 4:
					return "bit";
				default:
					return "";
			}
		}


		public object GetCellValue(long row, int col)
		{
			ColumnInfo ci = this[(int)row];
			switch (col)
			{
				case 0:
					return ci.GridIndex;
				case 1:
					return ci.ColumnIndex;
				case 2:
					return ci.ColumnName;
				case 3:
					return ci.ColumnType;
				case 4:
					return ci.Nullable;
				default:
					return "";
			}
		}

		public string GetCellData(long row, int col)
		{
			
			return GetCellValue(row, col).ToString();
		}

		// Copy column name from sorted list into buffer in FetchRow for one row
		public void FetchRow(IntPtr fo)
		{
			// Rows are taken in order from 0; LoadGridInfo starts them again, and so does a fetch
			// past the last row.
			if (curRow >= Count) curRow = 0;
			GridDataCommand.RowToBuffer(fo, ColumnsCount(), delegate(int c)
			{
				return GetCellValue(curRow, c);
			});
			curRow++;
		}
		
	}
}
