/*
 * Reads an SSMS results grid through reflection and turns either its selection or the whole grid
 * into rows that are fetched one at a time into native buffers. GridAccessor looks up the grid's
 * storage object, schema table, row count and cell getters once in its constructor, and later
 * calls reuse them. GridDataCommand turns the grid's selected blocks, or the whole grid, into row
 * and column ranges when it is constructed. After that it answers name, type and cell queries by
 * position through those ranges. FetchRow then passes each cell of the current row to RowToBuffer,
 * which encodes the value by the column's storage type and copies it into a buffer the fetch
 * object allocates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using System.Text;
using SytaFen.Dbm;
using SytaFen.Utils;

namespace SytaFen
{
	public class GridAccessor
	{
		private Control m_Grid;
		/// <summary>
		/// The storage object taken from the grid's GridStorage property; every cell read and the
		/// row count go through it.
		/// </summary>
		private object m_GridStorage;
		private MethodInfo m_GetCellDataAsString = null;
		private MethodInfo m_GetCellData = null;
		private PropertyInfo m_SelectedCells = null;
		private Type m_selCellType = null;
		private MethodInfo m_BlockOfCell_Contains = null;
		private PropertyInfo m_BlockOfCells_Y = null;
		private PropertyInfo m_BlockOfCells_Bottom = null;
		private PropertyInfo m_BlockOfCells_X = null;
		private PropertyInfo m_BlockOfCells_Right = null;
		private PropertyInfo _BlockOfCells_Height = null;

		public GridAccessor(Control grid)
		{
			m_Grid = grid;
			m_GridStorage = REF.GetProp(m_Grid, "GridStorage");
			// The schema table has one row per result column, so its row count is the column
			// count.
			SchemaTable = (DataTable)REF.GetField(m_GridStorage, "m_schemaTable");
			ColCount = SchemaTable.Rows.Count;
			// RowCount is read once here; rows added to the grid later are not counted.
			RowCount = (long)REF.CallMethod(m_GridStorage, "NumRows", new object[0]);
			m_GetCellDataAsString = m_GridStorage.GetType().GetMethod("GetCellDataAsString", REF.bfAll);
			m_GetCellData = m_GridStorage.GetType().GetMethod("GetCellData", REF.bfAll);
			m_SelectedCells = m_Grid.GetType().GetProperty("SelectedCells");
			// Assembly.GetType returns null when the type is absent, and AddCell then adds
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
		/// The selection collection is emptied, given one single-cell block, and then assigned back
		/// to the grid's SelectedCells property.
		/// </summary>
		public void SelectCell(long row, int col)
		{
			CollectionBase sel = SelectedCells;
			sel.Clear();
			AddCell(sel, row, col);
			SelectedCells = sel;
		}


		public CollectionBase SelectedCells
		{
			get
			{
				return (CollectionBase)m_SelectedCells.GetValue(m_Grid, null);
			}
			set
			{
				m_SelectedCells.SetValue(m_Grid, value, null);
			}
		}

		public void AddCell(CollectionBase sel, long row, int col)
		{
			// With no block type the collection is left unchanged, so SelectCell and SelectColumn
			// then set an empty selection.
			if (m_selCellType == null) return;
			object s = m_selCellType.GetConstructor(new Type[] { typeof(long), typeof(int) }).Invoke(new object[] { row, col });
			REF.CallMethod(sel, "Add", new object[] { s });
		}

		/// <summary>
		/// True as soon as any block contains the cell; an empty collection gives false.
		/// </summary>
		public bool IsSelected(CollectionBase sel, long row, int col)
		{
			foreach (var c in sel)
			{
				if ((bool)REF.CallMethod(c, "Contains", ref m_BlockOfCell_Contains, new object[] { row, col })) 
					return true;
			}
			return false;
		}

		private void GetSelNode(object node, out long rowMin, out long rowMax, out int colMin, out int colMax)
		{
			// Y and Bottom bound the rows, and X and Right bound the columns.
			rowMin = (long)REF.GetProp(node, "Y", ref m_BlockOfCells_Y);
			rowMax = (long)REF.GetProp(node, "Bottom", ref m_BlockOfCells_Bottom);
			colMin = (int)REF.GetProp(node, "X", ref m_BlockOfCells_X);
			colMax = (int)REF.GetProp(node, "Right", ref m_BlockOfCells_Right);
		}

		/// <summary>
		/// An empty collection leaves all four bounds at 0. For example, blocks covering rows 2–5 ×
		/// column 1 and rows 4–9 × column 3 give rows 2–9 and columns 1–3.
		/// </summary>
		public void GetSelRange(CollectionBase sel, out long rowMin, out long rowMax, out int colMin, out int colMax)
		{
			rowMin = 0;
			rowMax = 0;
			colMin = 0;
			colMax = 0;
			long row1, row2;
			int col1, col2;
			bool first = true;
			foreach (var c in sel)
			{
				GetSelNode(c, out row1, out row2, out col1, out col2);
				// The first block sets all four bounds, and each later one widens them.
				if (first)
				{
					first = false;
					rowMin = row1;
					rowMax = row2;
					colMin = col1;
					colMax = col2;
				}
				else
				{
					if (row1<rowMin) rowMin = row1;
					if (row2>rowMax) rowMax = row2;
					if (col1<colMin) colMin = col1;
					if (col2>colMax) colMax = col2;
				}
			}
		}

		/// <summary>
		/// Each block's row span and column span are added separately to their ranges; a null range
		/// skips that axis.
		/// </summary>
		public void GetSelRange(CollectionBase sel, IndexRanges rows, IndexRanges cols)
		{
			long rowMin;
			long rowMax;
			int colMin;
			int colMax;

			foreach (var c in sel)
			{
				GetSelNode(c, out rowMin, out rowMax, out colMin, out colMax);
				if (rows != null) rows.Add(rowMin, rowMax);
				if (cols != null) cols.Add(colMin, colMax);
			}
		}

		public string ColumnName(int colIndex)
		{
			return SchemaTable.Rows[colIndex][0].ToString();
		}

		public string ColumnType(int colIndex)
		{
			DataRow r = SchemaTable.Rows[colIndex];
			// Sized types get a suffix from the schema row. For example, nvarchar with r[2] = 50
			// gives "nvarchar(50)", and decimal with r[3] = 18 and r[4] = 2 gives "decimal(18,2)".
			// Any other type name is returned unchanged.
			string tp = r[24].ToString();
			switch (tp)
			{
				case "varchar":
				case "nvarchar":
				case "char":
				case "nchar":
				case "varbinary":
				case "binary":
					tp += "(" + r[2].ToString() + ")";
					break;
				case "decimal":
					tp += "(" + r[3].ToString() + "," + r[4].ToString() + ")";
					break;
			}
			return tp;
		}

		public void SelectColumn(int colIndex)
		{
			CollectionBase sel = SelectedCells;
			sel.Clear();
			AddCell(sel, 0, colIndex);
			// One cell at row zero is stretched to the full row count, so the block covers the
			// whole column; without the block type AddCell added none.
			if (sel.Count > 0)
				REF.SetProp(((IList)sel)[0], "Height", ref _BlockOfCells_Height, RowCount);
			SelectedCells = sel;
		}

	}

	public class GridDataCommand : IGridDataCommand
	{
		public delegate object GetFieldValue(int column);

		private GridAccessor Grid;
		private GridDataCommandID CommandID;
		long curRow;
		IndexRanges rows;
		IndexRanges cols;

		public GridDataCommand(Control grid, GridDataCommandID cmdId)
		{
			Grid = new GridAccessor(grid);
			CommandID = cmdId;
			rows = new IndexRanges();
			cols = new IndexRanges();
			// CopySelection takes both axes from the selection, and CopySelectedRows takes only
			// the rows from it. Any other command covers the whole grid: with 100 rows and 3
			// columns, that is rows 0–99 and columns 1–3.
			switch (CommandID)
			{
				case GridDataCommandID.CopySelection:
					Grid.GetSelRange(Grid.SelectedCells, rows, cols);
					break;
				case GridDataCommandID.CopySelectedRows:
					Grid.GetSelRange(Grid.SelectedCells, rows, null);
					// Column numbers start at 1 here, so ColumnName and ColumnType subtract one to
					// reach the schema row.
					cols.Add(1, Grid.ColCount);
					break;
				default:
					rows.Add(0, Grid.RowCount - 1);
					cols.Add(1, Grid.ColCount);
					break;
			}
			// curRow is FetchRow's position within rows; nothing in this class resets it after
			// this point.
			curRow = 0;
		}
		public string ColumnName(int colIndex)
		{
			return Grid.ColumnName((int)cols[colIndex]-1);
		}

		public int ColumnsCount()
		{
			return (int)cols.Count;
		}

		public string ColumnType(int colIndex)
		{
			return Grid.ColumnType((int)cols[colIndex]-1);
		}

		public int Command()
		{
			return (int)CommandID;
		}

		public string GetCellData(long row, int col)
		{
			// Cell reads pass the stored column number without subtracting one, unlike the schema
			// lookups.
			return Grid.GetCellDataAsString(rows[row], (int)cols[col]);
		}

		public long RowsCount()
		{
			return rows.Count;
		}

		public static void RowToBuffer(IntPtr fo, int colCount, GridDataCommand.GetFieldValue getValue)
		{
			// The pointer is wrapped as IDbManagerFetch for the whole row, and the finally block
			// releases that wrapper on every exit.
			IDbManagerFetch f = (IDbManagerFetch)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(fo);
			try
			{
				for (int c = 0; c < colCount; c++)
				{
					object o = getValue(c);
					// A null value is marked by AllocBuf(-1), and nothing is copied for it.
					if (o == null) f.AllocBuf(-1);
					else
					{
						RawStrorage tp = (RawStrorage)f.GetColumnType(c);
						byte[] data = new byte[0];
						switch (tp)
						{
							case RawStrorage.rsDOUBLE:
								data = BitConverter.GetBytes((double)o);
								break;
							case RawStrorage.rsFLOAT:
								data = BitConverter.GetBytes((float)o);
								break;
							case RawStrorage.rsBIT:
							case RawStrorage.rsBOOL:
								data = BitConverter.GetBytes((bool)o);
								break;
							case RawStrorage.rsINT8:
								// Signed and unsigned single bytes are both widened to a two-byte
								// short.
								data = BitConverter.GetBytes((short)(sbyte)o);
								break;
							case RawStrorage.rsUINT8:
								data = BitConverter.GetBytes((short)(byte)o);
								break;
							case RawStrorage.rsINT16:
								data = BitConverter.GetBytes((short)o);
								break;
							case RawStrorage.rsUINT16:
								data = BitConverter.GetBytes((ushort)o);
								break;
							case RawStrorage.rsINT32:
							case RawStrorage.rsINTERVALYM:
								data = BitConverter.GetBytes((int)o);
								break;
							case RawStrorage.rsUINT32:
								data = BitConverter.GetBytes((uint)o);
								break;
							case RawStrorage.rsINT64:
								data = BitConverter.GetBytes((long)o);
								break;
							case RawStrorage.rsUINT64:
								data = BitConverter.GetBytes((ulong)o);
								break;
							case RawStrorage.rsWCHAR:
								// SqlString.GetUnicodeBytes yields UTF-16 bytes for the text.
								data = new System.Data.SqlTypes.SqlString(o.ToString()).GetUnicodeBytes();
								break;
							case RawStrorage.rsBINARY:
								data = (byte[])o;
								break;
							case RawStrorage.rsGUID:
								data = ((Guid)o).ToByteArray();
								break;
							case RawStrorage.rsDECIMALSTR:
								string s = o.ToString();
								// The culture's decimal separator is replaced with a period, so
								// "3,14" under a comma culture becomes "3.14" before it is encoded
								// with Encoding.Default.
								string dec = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
								if (dec != ".") s = s.Replace(dec, ".");
								data = Encoding.Default.GetBytes(s);
								break;
							case RawStrorage.rsDATE:
							case RawStrorage.rsTIME:
							case RawStrorage.rsDATETIME:
							case RawStrorage.rsDATETIMETZ:
							case RawStrorage.rsINTERVALDS:
								// A leading mask byte says which parts follow: 1 adds a short year
								// plus month and day bytes, 2 adds hour, minute and second bytes,
								// 4 adds a byte 3 and a uint fraction, and 8 adds sbyte offset
								// hours and minutes.
								using (var dta = new System.IO.MemoryStream())
								using (var bw = new System.IO.BinaryWriter(dta))
								{
									byte mask = 0;
									if (o.GetType() == typeof(TimeSpan))
									{
										TimeSpan ts = (TimeSpan)o;
										if (tp == RawStrorage.rsINTERVALDS)
										{
											bw.Write((byte)10);
											// The sign flag is 1 when any of days, hours, minutes
											// or seconds is negative; the parts after it are
											// written as absolute values.
											bw.Write((short)(ts.Days >= 0 && ts.Hours >= 0 && ts.Minutes >= 0 && ts.Seconds >= 0 ? 0 : 1));
											bw.Write((uint)Math.Abs(ts.Days));
											bw.Write((uint)Math.Abs(ts.Hours));
											bw.Write((uint)Math.Abs(ts.Minutes));
											bw.Write((uint)Math.Abs(ts.Seconds));
											bw.Write((uint)(Math.Abs(ts.Milliseconds) * 1000000));
										}
										else
										{
											// A TimeSpan for a non-interval column writes only
											// time parts: mask 2, or 6 when milliseconds are
											// nonzero.
											mask = ts.Milliseconds == 0 ? (byte)2 : (byte)6;
											bw.Write(mask);
											bw.Write((byte)ts.Hours);
											bw.Write((byte)ts.Minutes);
											bw.Write((byte)ts.Seconds);
											if (ts.Milliseconds != 0)
											{
												bw.Write((byte)3);
												bw.Write((uint)(ts.Milliseconds * 1000000));
											}
										}
									}
									else
									{
										bool offs = o.GetType() == typeof(DateTimeOffset);
										DateTime dt;
										if (offs)
										{
											DateTimeOffset dts = (DateTimeOffset)o;
											dt = dts.DateTime;
										}
										else 
											dt = (DateTime)o;
										// A DateTimeOffset always gets mask 15 whatever the column
										// type. A DateTime gets 1 for rsDATE, 2 or 6 for rsTIME,
										// and 7 otherwise. Mask 7 gives 13 bytes: mask 1, date 4,
										// time 3 and fraction 5.
										if (offs) mask = 15;
										else if (tp == RawStrorage.rsDATE) mask = 1;
										else if (tp == RawStrorage.rsTIME)
										{
											mask = 2;
											if (dt.Millisecond != 0) mask += 4;
										}
										else 
											mask = 7;
										bw.Write(mask);
										if ((mask & 1) != 0)
										{
											bw.Write((short)dt.Year);
											bw.Write((byte)dt.Month);
											bw.Write((byte)dt.Day);
										}
										if ((mask & 2) != 0)
										{
											bw.Write((byte)dt.Hour);
											bw.Write((byte)dt.Minute);
											bw.Write((byte)dt.Second);
										}
										if ((mask & 4) != 0)
										{
											bw.Write((byte)3);
											// Milliseconds are scaled by one million, so 250 ms is
											// written as 250000000.
											bw.Write((uint)(dt.Millisecond * 1000000));
										}
										if ((mask & 8) != 0)
										{
											TimeSpan ts = ((DateTimeOffset)o).Offset;
											bw.Write((sbyte)ts.Hours);
											bw.Write((sbyte)ts.Minutes);
										}
									}
									data = dta.ToArray();
								}
								break;
							default:
								data = Encoding.Default.GetBytes(o.ToString());
								break;
						}
						// Empty data, such as an empty string, allocates a zero-length buffer and
						// skips the copy.
						int length = data.Length;
						IntPtr buffer = f.AllocBuf(length);
						// A zero buffer stops the row early; no later columns are written, and the
						// finally block releases the wrapper.
						if (buffer == IntPtr.Zero)
						{
							return;
						}
						if (length>0) System.Runtime.InteropServices.Marshal.Copy(data, 0, buffer, length);
					}
				}
			}
			finally
			{
				// The release also runs when a cast throws because a value does not match its
				// column's storage type.
				System.Runtime.InteropServices.Marshal.ReleaseComObject(f);
			}
		}

		// Copy from selected grid into buffer in FetchRow for one row
		public void FetchRow(IntPtr fo)
		{
			// Cells are read raw through the row and column ranges. A SqlTypes INullable that
			// IsNull becomes null and so a -1 buffer, and any other INullable is replaced by its
			// Value property.
			GridDataCommand.RowToBuffer(fo, ColumnsCount(), delegate(int c) 
			{
				object o = Grid.GetCellData(rows[curRow], (int)cols[c]);
				if (o is System.Data.SqlTypes.INullable) o = ((System.Data.SqlTypes.INullable)o).IsNull ? null : REF.GetProp(o, "Value");
				return o;
			});
			// The row advances even when RowToBuffer stopped early because a buffer allocation
			// returned zero.
			curRow++;
		}
	}
}
