/*
 * Dual COM interface describing one grid command and its data: the command code, column count,
 * names and types, a 64-bit row count and per-cell text.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("CF33D127-84EF-4F49-85CB-5FA46779F727")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IGridDataCommand
	{
		int Command();
		int ColumnsCount();
		Int64 RowsCount();
		string ColumnName(int colIndex);
		string ColumnType(int colIndex);
		string GetCellData(Int64 row, int col);
		void FetchRow(IntPtr fo);
	}
}
