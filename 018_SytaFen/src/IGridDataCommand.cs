/*
 * Describes grid data over COM: a command code, column names and types by index, and cells
 * addressed by long row and int column.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("CF33D127-84EF-4F49-85CB-5FA46779F727"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IGridDataCommand
	{
		int Command();
		int ColumnsCount();
		long RowsCount();
		string ColumnName(int colIndex);
		string ColumnType(int colIndex);
		string GetCellData(long row, int col);
		void FetchRow(IntPtr fo);
	}

	/// <summary>
	/// Members take implicit values 0 to 5 in declared order, so reordering changes their numbers.
	/// </summary>
	public enum GridDataCommandID
	{
		CopyAll,
		CopySelectedRows,
		CopySelection,
		DataPivot,
		OpenInExcel,
		ScriptData
	}
}
