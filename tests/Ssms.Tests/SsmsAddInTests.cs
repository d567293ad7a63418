using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.Grid;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SsmsHost;
using SytaFen;
using SytaFen.Dbm;
using Xunit;

// What the SSMS add-in tests (002, 017, 018) share: the SSMS host with one query window and its
// result grid, started once per test process (the add-ins keep their state in statics), and the
// native stand-ins' records, one file per test; and the tests that run alike on each add-in.
public abstract class SsmsAddInTests : IDisposable
{
  protected const string Grid = "SQL Results Grid Tab Context";
  protected static string[] started;
  protected static SsmsHost.Ssms host;
  protected static SsmsHost.QueryWindow query;
  protected static GridResultsGrid grid;
  // The product's popup and tool bar, named as the add-in names them.
  protected static string Product;
  protected readonly string log = Path.GetTempFileName();

  [DllImport("SytaFen.dll")] protected static extern IntPtr FetchObjNew(int[] colTypes, int count);
  [DllImport("SytaFen.dll")] protected static extern int FetchObjRecord(IntPtr obj);

  // Runs the start and keeps what it recorded in started.
  protected static void Start(Action start)
  {
    string file = Path.GetTempFileName();
    Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", file);
    start();
    started = File.ReadAllLines(file);
    File.Delete(file);
  }

  // A query window on dbo.Orders with a result grid of three rows, one name NULL.
  protected static void OpenOrders()
  {
    query = host.OpenQuery("SQLQuery1.sql", "", "select Id, Name, Amount from dbo.Orders");
    grid = query.AddResults(new[] {
        new ResultColumn { Name = "Id", TypeName = "int", Size = 4 },
        new ResultColumn { Name = "Name", TypeName = "nvarchar", Size = 50, AllowDBNull = true },
        new ResultColumn { Name = "Amount", TypeName = "decimal", Precision = 10, Scale = 2 } },
      new object[] { new SqlInt32(1), new SqlString("Ann"), new SqlDecimal(12.5m) },
      new object[] { new SqlInt32(2), SqlString.Null, new SqlDecimal(7m) },
      new object[] { new SqlInt32(3), new SqlString("Bob"), new SqlDecimal(30.25m) });
  }

  // The core pulls rows of a grid command through its fetch object, recording each row's buffers.
  protected static void Fetch(IGridDataCommand command, int rows, Func<string, RawStrorage> raw)
  {
    int[] types = Enumerable.Range(0, command.ColumnsCount()).Select(c => (int)raw(command.ColumnType(c))).ToArray();
    IntPtr fo = FetchObjNew(types, types.Length);
    for (int i = 0; i < rows; i++)
    {
      command.FetchRow(fo);
      FetchObjRecord(fo);
    }
    Marshal.Release(fo);
  }

  // Finds the text with the dialog "Find Value..." opens and gives the block its Find selects.
  protected static BlockOfCells FindValue(string text)
  {
    Click(Grid, Product, "Find Value...");
    Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.Name == "FindInGridDlg");
    dialog.Controls["cbText"].Text = text;
    ((Button)dialog.Controls["btnFind"]).PerformClick();
    dialog.Close();
    return grid.SelectedCells.Cast<BlockOfCells>().Single();
  }

  // The columns pane last opened as a tool window.
  protected static GridColumnsPane ColumnsPane()
  {
    return host.Window.Controls.OfType<SsmsHost.ToolWindow>().Select(w => w.Controls[0]).OfType<GridColumnsPane>().Last();
  }

  protected SsmsAddInTests()
  {
    Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
    host.Register();
    query.Activate();
  }

  public void Dispose()
  {
    File.Delete(log);
  }

  protected string[] Records(string export)
  {
    return File.ReadAllLines(log).Where(l => l.StartsWith(export + " ")).ToArray();
  }

  protected static void Click(string bar, params string[] captions)
  {
    host.Bars.Find(bar).Find(captions).Execute();
  }

  // The add-in's GetBar, asked from the back, finds the last of several bars with one name (as
  // for the SQL editor's context menu), also when it is the last bar of all.
  protected static void AssertLastBarFound(object addIn)
  {
    DteStandIn.Bar last = host.Bars.Define("Sql Editor Context Menu", Microsoft.VisualStudio.CommandBars.MsoBarType.msoBarTypePopup, "Cu&t");
    try
    {
      object found = addIn.GetType().GetMethod("GetBar", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(addIn, new object[] { "Sql Editor Context Menu", true });
      Assert.Same(last, DteStandIn.HostObject.Target(found));
    }
    finally
    {
      last.Delete();
    }
  }

  // Find with an invalid regular expression warns (the warning is closed as soon as it shows).
  [Fact]
  public void FindValueWarnsOfAnInvalidPattern()
  {
    Click(Grid, Product, "Find Value...");
    Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.Name == "FindInGridDlg");
    ((CheckBox)dialog.Controls.Find("chbRegExpr", true)[0]).Checked = true;
    dialog.Controls["cbText"].Text = "b(";
    string warning = null;
    using (Timer close = new Timer { Interval = 50 })
    {
      close.Tick += delegate
      {
        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
        if (box != null)
        {
          warning = box.Text;
          box.Close();
        }
      };
      close.Start();
      ((Button)dialog.Controls["btnFind"]).PerformClick();
    }
    dialog.Close();
    Assert.Equal("Warning", warning);
  }

  // Before the documents are known the pane lists nothing, and a click on a header sorts nothing.
  [Fact]
  public void ColumnsPaneSortsBeforeDocuments()
  {
    saDocuments docs = SSMS_IDE.Documents;
    SSMS_IDE.Documents = null;
    try
    {
      GridColumnsPane pane = new GridColumnsPane();
      DataGridView columns = (DataGridView)pane.Controls.Find("columnsGrid", true)[0];
      typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(columns, new object[] { new DataGridViewCellMouseEventArgs(3, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
      Assert.Empty(pane.ColumnInfos);
      pane.Dispose();
    }
    finally
    {
      SSMS_IDE.Documents = docs;
    }
  }

  // A result container without a grid gives no columns; the others are listed.
  [Fact]
  public void ColumnListSkipsAContainerWithoutGrid()
  {
    string[] listed = new GridColumns().Select(c => c.ColumnName).ToArray();
    SsmsHost.QueryWindow other = host.OpenQuery("SQLQuery2.sql", "", "select 1");
    other.AddResults(new[] { new ResultColumn { Name = "x", TypeName = "int", Size = 4 } }, new object[] { new SqlInt32(1) });
    object container = SSMS_IDE.ResultGridContainers(other.Script).Cast<object>().Single();
    container.GetType().GetField("m_grid").SetValue(container, null);
    try
    {
      Assert.Equal(listed, new GridColumns().Select(c => c.ColumnName));
    }
    finally
    {
      other.Close(vsSaveChanges.vsSaveChangesNo);
    }
  }
}
