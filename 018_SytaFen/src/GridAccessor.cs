/*
 * Wraps a grid control and reaches its internal storage and selection through reflection, to read
 * cell values and the column schema and to read or replace the selected blocks of cells. The
 * constructor reads the schema table, the row and column counts and the reflected methods and
 * block type once, and later calls reuse them. Selection changes follow a get, change, set cycle:
 * read SelectedCells, clear it or add blocks, then assign it back. Range queries read each block's
 * Y, Bottom, X and Right, and either merge them into one bounding box or add them to IndexRanges.
 */
#pragma warning disable 0169, 0001
namespace SytaFen
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Collections;
	using SytaFen.Utils;

	public class GridAccessor
	{
		private Control m_Grid;
		private object m_GridStorage;

		private MethodInfo m_GetCellDataAsString;
		private MethodInfo m_GetCellData;
		private PropertyInfo m_SelectedCells;
		private Type m_selCellType;

		/// <summary>
		/// Reflection handles for the block type's members, left null here and passed by ref to the
		/// helper calls in IsSelected and GetSelNode.
		/// </summary>
		private MethodInfo m_BlockOfCell_Contains;
		private PropertyInfo m_BlockOfCells_Y;
		private PropertyInfo m_BlockOfCells_Bottom;
		private PropertyInfo m_BlockOfCells_X;
		private PropertyInfo m_BlockOfCells_Right;

		public GridAccessor(Control grid)
		{
			m_Grid = grid;
			m_GridStorage = m_Grid.GetProp("GridStorage");
			SchemaTable = (DataTable)m_GridStorage.GetField("m_schemaTable");
			// The schema table holds one row per grid column, so its row count is the column
			// count.
			ColCount = SchemaTable.Rows.Count;
			// Read once, so rows the grid gains later are not counted until a new accessor is
			// built.
			RowCount = (long)m_GridStorage.CallMethod("NumRows");
			m_GetCellDataAsString = m_GridStorage.GetType().GetMethod("GetCellDataAsString", REF.bfAll);
			m_GetCellData = m_GridStorage.GetType().GetMethod("GetCellData", REF.bfAll);
			m_SelectedCells = m_Grid.GetType().GetProperty("SelectedCells");
			// If that assembly has no such type, m_selCellType stays null and AddCell adds
			// nothing.
			m_selCellType = m_SelectedCells.GetValue(m_Grid, null).GetType().Assembly.GetType("Microsoft.SqlServer.Management.UI.Grid.BlockOfCells");
		}

		public DataTable SchemaTable { get; set; }

		public long RowCount { get; set; }

		public int ColCount { get; set; }

		public string GetCellDataAsString(long row, int col)
		{
			return (string)m_GetCellDataAsString.Invoke(m_GridStorage, new object[] { row, col });
		}

		public object GetCellData(long row, int col)
		{
			return m_GetCellData.Invoke(m_GridStorage, new object[] { row, col });
		}

		/// <summary>
		/// Replaces the whole selection with one block at (row, col); the grid takes the change
		/// only when the collection is assigned back.
		/// </summary>
		public void SelectCell(long row, int col)
		{
			var sel = SelectedCells;
			sel.Clear();
			AddCell(sel, row, col);
			SelectedCells = sel;
		}

		public CollectionBase SelectedCells
		{
			get { return (CollectionBase)m_SelectedCells.GetValue(m_Grid, null); }
			set { m_SelectedCells.SetValue(m_Grid, value, null); }
		}

		/// <summary>
		/// Builds a block through its (long, int) constructor and adds it through the collection's
		/// own Add.
		/// </summary>
		public void AddCell(CollectionBase sel, long row, int col)
		{
			if (m_selCellType == null)
				return;
			var cell = m_selCellType.GetConstructor(new Type[] { typeof(long), typeof(int) }).Invoke(new object[] { row, col });
			sel.CallMethod("Add", new object[] { cell });
		}

		/// <summary>
		/// True as soon as any block contains the cell; an empty selection gives false.
		/// </summary>
		public Boolean IsSelected(CollectionBase sel, long row, int col)
		{
			foreach (var sc in sel)
			{
				if ((bool)sc.CallMethod("Contains", ref m_BlockOfCell_Contains, new object[] { row, col }))
					return true;
			}
			return false;
		}

		private void GetSelNode(object node, out long rowMin, out long rowMax, out int colMin, out int colMax)
		{
			rowMin = (long)node.GetProp("Y", ref m_BlockOfCells_Y);
			rowMax = (long)node.GetProp("Bottom", ref m_BlockOfCells_Bottom);
			colMin = (int)node.GetProp("X", ref m_BlockOfCells_X);
			colMax = (int)node.GetProp("Right", ref m_BlockOfCells_Right);
		}

		/// <summary>
		/// With an empty selection all four stay 0. Example: blocks with Y 2, Bottom 5 and Y 8,
		/// Bottom 9 give rowMin 2 and rowMax 9.
		/// </summary>
		public void GetSelRange(CollectionBase sel, out long rowMin, out long rowMax, out int colMin, out int colMax)
		{
			rowMin = 0;
			rowMax = 0;
			colMin = 0;
			colMax = 0;
			bool first = true;
			foreach (var node in sel)
			{
				long rMin, rMax;
				int cMin, cMax;
				GetSelNode(node, out rMin, out rMax, out cMin, out cMax);
				// The first block sets the bounds, and each later one widens them.
				if (first)
				{
					first = false;
					rowMin = rMin;
					rowMax = rMax;
					colMin = cMin;
					colMax = cMax;
				}
				else
				{
					if (rMin < rowMin)
						rowMin = rMin;
					if (rMax > rowMax)
						rowMax = rMax;
					if (cMin < colMin)
						colMin = cMin;
					if (cMax > colMax)
						colMax = cMax;
				}
			}
		}

		/// <summary>
		/// Unlike the overload above, this keeps gaps between blocks, since IndexRanges merges only
		/// overlapping or adjacent spans; a null argument skips that axis.
		/// </summary>
		public void GetSelRange(CollectionBase sel, IndexRanges rows, IndexRanges cols)
		{
			foreach (var node in sel)
			{
				long rMin, rMax;
				int cMin, cMax;
				GetSelNode(node, out rMin, out rMax, out cMin, out cMax);
				if (rows != null) rows.Add(rMin, rMax);
				if (cols != null) cols.Add(cMin, cMax);
			}
		}

		public string ColumnName(int colIndex)
		{
			return SchemaTable.Rows[colIndex][0].ToString();
		}

		/// <summary>
		/// Example: "varchar" with size 50 becomes "varchar(50)", and "decimal" with 18 and 2
		/// becomes "decimal(18,2)"; other types pass through unchanged.
		/// </summary>
		public string ColumnType(int colIndex)
		{
			var row = SchemaTable.Rows[colIndex];
			var colType = row[24].ToString();
			switch (colType)
			{
				case "varchar":
				case "nvarchar":
				case "char":
				case "nchar":
				case "varbinary":
				case "binary":
					colType += "(" + row[2].ToString() + ")"; // ColumnSize
					break;
				case "decimal":
					colType += "(" + row[3].ToString() + "," + row[4].ToString() + ")"; // Numeric precision
					break;
			}
			return colType;
		}

		public void SelectColumn(int colIndex)
		{
			var sel = SelectedCells;
			sel.Clear();
			AddCell(sel, 0, colIndex);
			// Stretches the single cell block started at row 0 to RowCount rows so it covers the
			// whole column; without the block type AddCell added none.
			if (sel.Count > 0)
				REF.SetProp(((IList)sel)[0], "Height", ref _BlockOfCells_Height, RowCount);
			SelectedCells = sel;
		}
		private PropertyInfo _BlockOfCells_Height;

	}
}
