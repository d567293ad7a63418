// Stands in for an SSMS query window: its document view (the query editor control with its result
// grids, from the SQLEditors stand-in), and the members HostObject answers Window, Document,
// TextDocument, TextSelection and EditPoint calls from (one edit point: the whole text).
using System;
using System.IO;
using System.Windows.Forms;
using DteStandIn;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;

namespace SsmsHost
{
  public class QueryWindow : TabPage
  {
    readonly Ssms host;
    public readonly SqlScriptEditorControl Script = new SqlScriptEditorControl { Dock = DockStyle.Fill };

    public QueryWindow(Ssms host, string name, string fullName, string text) : base(name)
    {
      this.host = host;
      Name = name;
      FullName = fullName;
      Saved = true;
      Controls.Add(Script);
      Script.Editor.Text = text;
      Script.Editor.TextChanged += delegate { Saved = false; };
    }

    public TextBox Editor { get { return Script.Editor; } }

    // A result set in a new grid, with the host's grid context menu.
    public GridResultsGrid AddResults(ResultColumn[] columns, params object[][] rows)
    {
      GridResultsGrid grid = Script.AddResults(columns, rows);
      grid.ContextMenuStrip = host.ContextMenuOf("SQL Results Grid Tab Context");
      return grid;
    }

    // Window, Document, ProjectItem
    public string FullName { get; private set; }
    public bool Saved { get; set; }
    public string Caption { get { return Name + " - localhost.db (sa)"; } }
    public object Document { get { return this; } }
    public object ActiveWindow { get { return this; } }
    public object ProjectItem { get { return this; } }
    public object Collection { get { return host.Documents; } }

    public object Object(string modelKind)
    {
      return HostObject.Wrap<TextDocument>(this);
    }

    public void Activate()
    {
      QueryWindow lost = host.ActiveDocument;
      host.ActiveDocument = this;
      host.Queries.SelectedTab = this;
      host.Events.Activated(this, lost);
    }

    public vsSaveStatus Save(string fileName)
    {
      if (fileName != "")
        FullName = fileName;
      File.WriteAllText(FullName, Editor.Text);
      Saved = true;
      host.Events.Saved(this);
      return vsSaveStatus.vsSaveSucceeded;
    }

    public void Close(vsSaveChanges save)
    {
      host.Events.Closing(this);
      host.Queries.TabPages.Remove(this);
      if (host.ActiveDocument == this)
        host.ActiveDocument = null;
    }

    // TextDocument, TextSelection, EditPoint
    public object Selection { get { return this; } }
    public object StartPoint { get { return this; } }
    public object EndPoint { get { return this; } }

    public void SelectAll()
    {
      Editor.SelectAll();
    }

    public void Delete(int count)
    {
      Editor.SelectedText = "";
    }

    public object CreateEditPoint()
    {
      return this;
    }

    public string GetText(object point)
    {
      return Editor.Text;
    }

    // Inserts at the end point, the only point handed out.
    public void Insert(string text)
    {
      Editor.AppendText(text);
    }
  }
}
