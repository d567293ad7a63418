/*
 * Integer codes for grid data commands, chosen by command name in SSMS_IDE.ExecuteGridCommand.
 */
namespace SytaFen
{
	public enum GridDataCommandID : int
	{
		CopyAll = 0,
		CopySelectedRows = 1,
		CopySelection = 2,
		DataPivot = 3,
		OpenInExcel = 4,
		ScriptData = 5,
	}
}
