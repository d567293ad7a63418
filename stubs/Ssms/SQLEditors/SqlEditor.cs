// Stands in for SSMS's SQLEditors: the query editor control (the document view of a query
// window: a text editor over its results pane) and the result grids with their storage, with
// the private fields the add-ins reach by name (m_sqlResultsControl, m_gridResultsPage,
// firstGridPanel, m_gridContainers, m_grid, m_schemaTable). The host gives each result set's
// columns and rows (SqlTypes values); no query runs. The editor's connection (m_connection, which
// Connect opens) is any open or closed IDbConnection the host gives it.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.Grid;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
  public class SqlScriptEditorControl : UserControl
  {
    public readonly TextBox Editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
    readonly SqlResultsControl m_sqlResultsControl = new SqlResultsControl();
    // The editor's own connection, given by the host.
    IDbConnection m_connection;

    public SqlScriptEditorControl()
    {
      Controls.Add(Editor);
      Controls.Add(m_sqlResultsControl.m_gridResultsPage);
    }

    public IDbConnection Connection { get { return m_connection; } set { m_connection = value; } }

    // SSMS's connect of the editor: opens its connection.
    public void Connect()
    {
      if (m_connection.State != ConnectionState.Open)
        m_connection.Open();
    }

    // The type's name, as SSMS's editor control answers.
    public override string ToString()
    {
      return GetType().FullName;
    }

    // Shows a result set in a new grid below the others.
    public GridResultsGrid AddResults(ResultColumn[] columns, object[][] rows)
    {
      GridResultsPage page = m_sqlResultsControl.m_gridResultsPage;
      GridResultsGrid grid = new GridResultsGrid(new GridStorage(columns, rows)) { Dock = DockStyle.Top, Height = 120 };
      page.m_gridContainers.Add(new GridResultsContainer { m_grid = grid });
      page.firstGridPanel.Controls[0].Controls.Add(grid);
      return grid;
    }
  }

  class SqlResultsControl
  {
    public readonly GridResultsPage m_gridResultsPage = new GridResultsPage();
  }

  class GridResultsPage : Panel
  {
    public readonly Panel firstGridPanel = new Panel { Dock = DockStyle.Fill };
    public readonly GridContainerCollection m_gridContainers = new GridContainerCollection();

    public GridResultsPage()
    {
      Dock = DockStyle.Bottom;
      Height = 200;
      firstGridPanel.Controls.Add(new Panel { Dock = DockStyle.Fill, AutoScroll = true });
      Controls.Add(firstGridPanel);
    }
  }

  class GridContainerCollection : CollectionBase
  {
    public void Add(GridResultsContainer container)
    {
      List.Add(container);
    }
  }

  class GridResultsContainer
  {
    public GridResultsGrid m_grid;
  }

  public class ResultColumn
  {
    public string Name, TypeName;
    public int Size, Precision, Scale;
    public bool AllowDBNull;
  }

  public class GridResultsGrid : GridControl
  {
    public GridResultsGrid(GridStorage storage)
    {
      GridStorage = storage;
      foreach (DataRow column in storage.m_schemaTable.Rows)
        View.Columns.Add((string)column[0], (string)column[0]);
      for (long row = 0; row < storage.NumRows(); row++)
      {
        string[] cells = new string[storage.m_schemaTable.Rows.Count];
        for (int col = 0; col < cells.Length; col++)
          cells[col] = storage.GetCellDataAsString(row, col + 1);
        View.Rows.Add(cells);
      }
    }

    public GridStorage GridStorage { get; private set; }
  }

  // The rows of one result set and its schema in SqlDataReader.GetSchemaTable's layout.
  public class GridStorage
  {
    static readonly string[] schemaColumns = { "ColumnName", "ColumnOrdinal", "ColumnSize", "NumericPrecision",
      "NumericScale", "IsUnique", "IsKey", "BaseServerName", "BaseCatalogName", "BaseColumnName", "BaseSchemaName",
      "BaseTableName", "DataType", "AllowDBNull", "ProviderType", "IsAliased", "IsExpression", "IsIdentity",
      "IsAutoIncrement", "IsRowVersion", "IsHidden", "IsLong", "IsReadOnly", "ProviderSpecificDataType", "DataTypeName" };
    internal readonly DataTable m_schemaTable = new DataTable();
    readonly object[][] rows;

    public GridStorage(ResultColumn[] columns, object[][] rows)
    {
      this.rows = rows;
      foreach (string name in schemaColumns)
        m_schemaTable.Columns.Add(name, name == "AllowDBNull" ? typeof(bool) : typeof(object));
      for (int i = 0; i < columns.Length; i++)
      {
        DataRow row = m_schemaTable.NewRow();
        row["ColumnName"] = columns[i].Name;
        row["ColumnOrdinal"] = i;
        row["ColumnSize"] = columns[i].Size;
        row["NumericPrecision"] = columns[i].Precision;
        row["NumericScale"] = columns[i].Scale;
        row["AllowDBNull"] = columns[i].AllowDBNull;
        row["DataTypeName"] = columns[i].TypeName;
        m_schemaTable.Rows.Add(row);
      }
    }

    public long NumRows()
    {
      return rows.Length;
    }

    // Column 0 is the row header (the row number).
    public object GetCellData(long row, int col)
    {
      return col == 0 ? (object)(row + 1) : rows[row][col - 1];
    }

    public string GetCellDataAsString(long row, int col)
    {
      object value = GetCellData(row, col);
      return value is INullable && ((INullable)value).IsNull ? "NULL" : value.ToString();
    }
  }
}
