// Stands in for SSMS's Microsoft.SqlServer.GridControl: the grid control of the result pane, with
// its selection (blocks of cells; the getter hands out a copy, as SSMS's does) shown on a
// DataGridView. Grid column 0 is the row header: data column j is view column j - 1.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.Grid
{
  /// <summary>
  /// Keeps the block selection in step with the view: a user's change rebuilds it as one
  /// single-cell block per selected cell, while the setter reselects each cell some block covers,
  /// the showing flag stopping that from rebuilding it.
  /// </summary>
  public class BlockOfCells
  {
    public BlockOfCells(long row, int col)
    {
      Y = row;
      X = col;
      Height = 1;
      Width = 1;
    }

    public long Y { get; set; }
    public int X { get; set; }
    public long Height { get; set; }
    public int Width { get; set; }
    public long Bottom { get { return Y + Height - 1; } }
    public int Right { get { return X + Width - 1; } }

    public bool Contains(long row, int col)
    {
      return row >= Y && row <= Bottom && col >= X && col <= Right;
    }
  }

  public class BlockOfCellsCollection : CollectionBase
  {
    public int Add(BlockOfCells block)
    {
      return List.Add(block);
    }

    public BlockOfCells this[int index] { get { return (BlockOfCells)List[index]; } }
  }

  public class GridControl : UserControl
  {
    protected readonly DataGridView View = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
    BlockOfCellsCollection selection = new BlockOfCellsCollection();
    bool showing;

    public GridControl()
    {
      Controls.Add(View);
      View.SelectionChanged += delegate {
        if (showing)
          return;
        selection = new BlockOfCellsCollection();
        foreach (DataGridViewCell cell in View.SelectedCells)
          selection.Add(new BlockOfCells(cell.RowIndex, cell.ColumnIndex + 1));
      };
    }

    public BlockOfCellsCollection SelectedCells
    {
      get { return Copy(selection); }
      set
      {
        selection = Copy(value);
        showing = true;
        View.ClearSelection();
        foreach (DataGridViewRow row in View.Rows)
          foreach (DataGridViewCell cell in row.Cells)
            cell.Selected = IsSelected(cell.RowIndex, cell.ColumnIndex + 1);
        showing = false;
      }
    }

    bool IsSelected(long row, int col)
    {
      foreach (BlockOfCells block in selection)
        if (block.Contains(row, col))
          return true;
      return false;
    }

    static BlockOfCellsCollection Copy(BlockOfCellsCollection blocks)
    {
      BlockOfCellsCollection copy = new BlockOfCellsCollection();
      foreach (BlockOfCells block in blocks)
        copy.Add(block);
      return copy;
    }
  }
}
