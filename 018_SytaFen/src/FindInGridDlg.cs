/*
 * Find dialog for a results grid control. It reads the search text and options from its own
 * controls, walks the grid's cells row by row through GridAccessor, and replaces the grid
 * selection with the matching cells. The search cursor (CurRow, CurCol) and the scope bounds live
 * in fields, so repeated Find clicks resume after the last hit. FirstEntry marks that the next
 * Search must rebuild them, and any change of text or option calls ResetSearch to force that. The
 * dialog shows itself from its constructor and closes when the grid is disposed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions ;

namespace SytaFen
{
	public class FindInGridDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Label lblFindText;
		private System.Windows.Forms.ComboBox cbText;
		private System.Windows.Forms.Button btnFindAll;
		private System.Windows.Forms.GroupBox gbOptions;
		private System.Windows.Forms.CheckBox chbRegExpr;
		private System.Windows.Forms.CheckBox chbWholeCell;
		private System.Windows.Forms.CheckBox chbCaseSens;
		private System.Windows.Forms.GroupBox gbScope;
		private System.Windows.Forms.RadioButton rbSelectedCells;
		private System.Windows.Forms.RadioButton rbEntireGrid;
		private System.Windows.Forms.GroupBox gbDirection;
		private System.Windows.Forms.RadioButton rbEntireScope;
		private System.Windows.Forms.RadioButton rbBackward;
		private System.Windows.Forms.RadioButton rbForward;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Kept apart from Grid so the Disposed subscription can be removed on close; set to null
		/// once unsubscribed or once the grid is gone.
		/// </summary>
		System.Windows.Forms.Control m_Grid;
		GridAccessor Grid;
		/// <summary>
		/// Cursor of the next cell to test; it survives between Search calls while FirstEntry is
		/// false.
		/// </summary>
		long CurRow;
		int CurCol;
		/// <summary>
		/// True until a single-hit Find succeeds; while true, Search recomputes the bounds and
		/// start cell and adds the text to the history.
		/// </summary>
		bool FirstEntry;
		/// <summary>
		/// Selected cells captured at the start of a search when the scope is Selected cells; null
		/// means every cell in the bounds is tested.
		/// </summary>
		CollectionBase searchRange;
		/// <summary>
		/// Inclusive bounds walked by Search; rows start at 0 and columns at 1.
		/// </summary>
		long rMin, rMax;
		int cMin, cMax;

		public FindInGridDlg(System.Windows.Forms.Control grid)
		{
			InitializeComponent();

			cbText.Select();
			this.Grid = new GridAccessor(grid);
			m_Grid = grid;
			// Closes the dialog if the grid goes away while it is open; FindInGridDlg_FormClosed
			// removes this handler.
			m_Grid.Disposed += new System.EventHandler(this.Grid_Disposed) ;
			ResetSearch();

			// Shown modeless, so callers only construct it.
			this.Show() ;
		}

 		private void BtnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void BtnFindAll_Click(object sender, System.EventArgs e)
		{
			this.Search(true);
		}

		private void BtnFind_Click(object sender, System.EventArgs e)
		{
			this.Search(false);
		}

		void Search(bool findAll)
		{
			// This function traverses the scope grid backwards or forwards and searches cells by specified conditions
			//      findAll - flag that user wants to find all occurrence in scope
			// All other data is retrieved from form's controls

			bool wholeCell = this.chbWholeCell.Checked;
			bool caseSens = this.chbCaseSens.Checked;
			bool backward = this.rbBackward.Checked;

			if(FirstEntry)
			{
				if(rbSelectedCells.Checked)
				{
					searchRange = Grid.SelectedCells;
				}
				else
				{
					searchRange = null;
				}
	
				if(searchRange != null)
				{
					Grid.GetSelRange(searchRange, out rMin, out rMax, out cMin, out cMax);
				}

				rMin = 0;
				rMax = Grid.RowCount - 1;
				cMin = 1;
				cMax = Grid.ColCount;
	
				// Backward starts at the bottom-right cell and forward at the top-left; for
				// example, with 10 rows and 3 columns, backward starts at row 9, column 3.
				if(backward)
				{
					CurCol = cMax;
					CurRow = rMax;
				}
				else
				{
					CurCol = cMin;
					CurRow = rMin;
				}
			}

			string txt = cbText.Text;
			// An empty text returns before anything is searched, leaving the cursor and FirstEntry
			// unchanged.
			if(txt.Length == 0)
			{
				MessageBox.Show("Text to search is not specified.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return ;
			}

			if(FirstEntry)
			{
				// Put search string in the dropdown list of search strings
				cbText.Items.Remove(txt);
				// Removing first keeps each string once and moves a repeated one to the top.
				cbText.Items.Insert(0, txt);
			}

			Regex regex = null;
			if(chbRegExpr.Checked)
			{
				try
				{
					// For regular expressions, ignoring case comes from IgnoreCase; plain text is
					// lower-cased instead, below.
					regex = new System.Text.RegularExpressions.Regex(txt, caseSens ? RegexOptions.Compiled : RegexOptions.Compiled | RegexOptions.IgnoreCase );
				}
				catch(ArgumentException ex)
				{
					// A malformed pattern is reported, and nothing is searched.
					MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return ;
				}
			}
			else if(!caseSens)
				txt = txt.ToLower();

			// Matches of this pass are gathered here and become the grid's selection.
			CollectionBase newSearchRange = Grid.SelectedCells;
			newSearchRange.Clear();

			// Iterate through columns and rows
			while(CurRow >=rMin && CurRow <= rMax)
			{
				bool sel = (searchRange == null || Grid.IsSelected(searchRange, CurRow, CurCol));
				if(sel)
				{
					string cellData = Grid.GetCellDataAsString(CurRow, CurCol);
					if(regex != null)
					{
						// Regular expression match
						Match match = regex.Match(cellData);
						// With Whole cells only, the first match must span the full cell: pattern
						// ab on abc gives a 2-char match against 3 chars and is rejected.
						sel = match.Success && (!wholeCell || match.Length == cellData.Length);
					}
					else
					{
						// Both sides are lower-cased when case is ignored, so Foo matches FOO.
						if(!caseSens)
							cellData = cellData.ToLower();
						if(wholeCell)
							sel = (cellData == txt);
						else
							sel = cellData.Contains(txt);
					}

					if(sel)
						Grid.AddCell(newSearchRange, CurRow, CurCol);
				}

				// Search for the next cell
				if(backward)
				{
					// Moving past the first column wraps to the last column of the previous row;
					// the loop ends when CurRow falls below rMin.
					if(--CurCol < cMin)
					{
						--CurRow;
						CurCol = cMax;
					}
				}
				else
				{
					// Forward wrap: with cMax 3, leaving row 0, column 3 moves to row 1, column 1.
					if(++CurCol > cMax)
					{
						++CurRow;
						CurCol = cMin;
					}
				}

				// Searching for the next value
				if(sel && !findAll)
				{
					// The cursor was advanced before this return, so the next Find continues after
					// this hit instead of finding it again.
					FirstEntry = false;
					Grid.SelectedCells = newSearchRange;
					return;
				}
			}

			// Find All with hits reports the count; no hit since the last reset reports not found;
			// otherwise a single-hit Find ran past the end after earlier hits.
			if(findAll && newSearchRange.Count > 0)
			{
				Grid.SelectedCells = newSearchRange;
				MessageBox.Show(string.Format("Found {0} entries.", newSearchRange.Count), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else if(FirstEntry)
			{
				MessageBox.Show(string.Format("Search string '{0}' is not found.",cbText.Text), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show("Find reached the starting point", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			// Any finished pass, with or without hits, makes the next Search start over from the
			// scope start.
			ResetSearch();
		}		

		private void CbText_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter in the text box acts like the Find button.
			if(e.KeyCode == Keys.Return)
				BtnFind_Click(sender, e);
		}

		private void FindInGridDlg_FormClosed(object sender, FormClosedEventArgs e)
		{
			if(m_Grid != null)
			{
				// Removing the handler stops the grid's event from keeping a reference to the
				// closed dialog.
				m_Grid.Disposed -= new EventHandler(this.Grid_Disposed) ;
				m_Grid = null;
			}
		}

		private void DlgControl_Click(object sender, System.EventArgs e)
		{
			// Shared by the text, option, scope and direction controls: any change invalidates the
			// stored cursor.
			ResetSearch();
		}

		private void Grid_Disposed(object sender, System.EventArgs e)
		{
			// The grid underneath is disposed and doesn't exist any more, so cancel the dialog too
			m_Grid = null;
			// m_Grid is cleared first so FormClosed does not touch the disposed grid.
			Close() ;
		}

		private void ResetSearch()
		{
			FirstEntry = true;
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnFind = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.lblFindText = new System.Windows.Forms.Label();
			this.cbText = new System.Windows.Forms.ComboBox();
			this.btnFindAll = new System.Windows.Forms.Button();
			this.gbOptions = new System.Windows.Forms.GroupBox();
			this.chbRegExpr = new System.Windows.Forms.CheckBox();
			this.chbWholeCell = new System.Windows.Forms.CheckBox();
			this.chbCaseSens = new System.Windows.Forms.CheckBox();
			this.gbScope = new System.Windows.Forms.GroupBox();
			this.rbSelectedCells = new System.Windows.Forms.RadioButton();
			this.rbEntireGrid = new System.Windows.Forms.RadioButton();
			this.gbDirection = new System.Windows.Forms.GroupBox();
			this.rbBackward = new System.Windows.Forms.RadioButton();
			this.rbForward = new System.Windows.Forms.RadioButton();
			this.rbEntireScope = new System.Windows.Forms.RadioButton();
			this.gbOptions.SuspendLayout();
			this.gbScope.SuspendLayout();
			this.gbDirection.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnFind
			// 
			this.btnFind.Location = new System.Drawing.Point(219, 238);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(75, 23);
			this.btnFind.TabIndex = 0;
			this.btnFind.Text = "Find";
			this.btnFind.UseVisualStyleBackColor = true;
			this.btnFind.Click += new System.EventHandler(this.BtnFind_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(378, 238);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
			// 
			// lblFindText
			// 
			this.lblFindText.AutoSize = true;
			this.lblFindText.Location = new System.Drawing.Point(12, 23);
			this.lblFindText.Name = "lblFindText";
			this.lblFindText.Size = new System.Drawing.Size(63, 13);
			this.lblFindText.TabIndex = 2;
			this.lblFindText.Text = "Text to find:";
			// 
			// cbText
			// 
			this.cbText.FormattingEnabled = true;
			this.cbText.Location = new System.Drawing.Point(76, 20);
			this.cbText.Name = "cbText";
			this.cbText.Size = new System.Drawing.Size(377, 21);
			this.cbText.TabIndex = 3;
			this.cbText.TextChanged += new System.EventHandler(this.DlgControl_Click);
			this.cbText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CbText_KeyDown);
			// 
			// btnFindAll
			// 
			this.btnFindAll.Location = new System.Drawing.Point(300, 238);
			this.btnFindAll.Name = "btnFindAll";
			this.btnFindAll.Size = new System.Drawing.Size(72, 23);
			this.btnFindAll.TabIndex = 4;
			this.btnFindAll.Text = "Find All";
			this.btnFindAll.UseVisualStyleBackColor = true;
			this.btnFindAll.Click += new System.EventHandler(this.BtnFindAll_Click);
			// 
			// gbOptions
			// 
			this.gbOptions.Controls.Add(this.chbRegExpr);
			this.gbOptions.Controls.Add(this.chbWholeCell);
			this.gbOptions.Controls.Add(this.chbCaseSens);
			this.gbOptions.Location = new System.Drawing.Point(15, 54);
			this.gbOptions.Name = "gbOptions";
			this.gbOptions.Size = new System.Drawing.Size(205, 169);
			this.gbOptions.TabIndex = 5;
			this.gbOptions.TabStop = false;
			this.gbOptions.Text = "Options";
			// 
			// chbRegExpr
			// 
			this.chbRegExpr.AutoSize = true;
			this.chbRegExpr.Location = new System.Drawing.Point(16, 66);
			this.chbRegExpr.Name = "chbRegExpr";
			this.chbRegExpr.Size = new System.Drawing.Size(121, 17);
			this.chbRegExpr.TabIndex = 2;
			this.chbRegExpr.Text = "Regular expressions";
			this.chbRegExpr.UseVisualStyleBackColor = true;
			this.chbRegExpr.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// chbWholeCell
			// 
			this.chbWholeCell.AutoSize = true;
			this.chbWholeCell.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.chbWholeCell.Location = new System.Drawing.Point(16, 43);
			this.chbWholeCell.Name = "chbWholeCell";
			this.chbWholeCell.Size = new System.Drawing.Size(103, 17);
			this.chbWholeCell.TabIndex = 1;
			this.chbWholeCell.Text = "Whole cells only";
			this.chbWholeCell.UseVisualStyleBackColor = true;
			this.chbWholeCell.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// chbCaseSens
			// 
			this.chbCaseSens.AutoSize = true;
			this.chbCaseSens.Location = new System.Drawing.Point(16, 20);
			this.chbCaseSens.Name = "chbCaseSens";
			this.chbCaseSens.Size = new System.Drawing.Size(94, 17);
			this.chbCaseSens.TabIndex = 0;
			this.chbCaseSens.Text = "Case sensitive";
			this.chbCaseSens.UseVisualStyleBackColor = true;
			this.chbCaseSens.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// gbScope
			// 
			this.gbScope.Controls.Add(this.rbSelectedCells);
			this.gbScope.Controls.Add(this.rbEntireGrid);
			this.gbScope.Location = new System.Drawing.Point(235, 54);
			this.gbScope.Name = "gbScope";
			this.gbScope.Size = new System.Drawing.Size(218, 69);
			this.gbScope.TabIndex = 6;
			this.gbScope.TabStop = false;
			this.gbScope.Text = "Scope";
			// 
			// rbSelectedCells
			// 
			this.rbSelectedCells.AutoSize = true;
			this.rbSelectedCells.Location = new System.Drawing.Point(16, 42);
			this.rbSelectedCells.Name = "rbSelectedCells";
			this.rbSelectedCells.Size = new System.Drawing.Size(91, 17);
			this.rbSelectedCells.TabIndex = 1;
			this.rbSelectedCells.TabStop = true;
			this.rbSelectedCells.Text = "Selected cells";
			this.rbSelectedCells.UseVisualStyleBackColor = true;
			this.rbSelectedCells.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// rbEntireGrid
			// 
			this.rbEntireGrid.AutoSize = true;
			this.rbEntireGrid.Checked = true;
			this.rbEntireGrid.Location = new System.Drawing.Point(16, 19);
			this.rbEntireGrid.Name = "rbEntireGrid";
			this.rbEntireGrid.Size = new System.Drawing.Size(72, 17);
			this.rbEntireGrid.TabIndex = 0;
			this.rbEntireGrid.TabStop = true;
			this.rbEntireGrid.Text = "Entire grid";
			this.rbEntireGrid.UseVisualStyleBackColor = true;
			this.rbEntireGrid.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// gbDirection
			// 
			this.gbDirection.Controls.Add(this.rbBackward);
			this.gbDirection.Controls.Add(this.rbForward);
			this.gbDirection.Controls.Add(this.rbEntireScope);
			this.gbDirection.Location = new System.Drawing.Point(235, 129);
			this.gbDirection.Name = "gbDirection";
			this.gbDirection.Size = new System.Drawing.Size(218, 94);
			this.gbDirection.TabIndex = 7;
			this.gbDirection.TabStop = false;
			this.gbDirection.Text = "Direction and Origin";
			// 
			// rbBackward
			// 
			this.rbBackward.AutoSize = true;
			this.rbBackward.Location = new System.Drawing.Point(15, 65);
			this.rbBackward.Name = "rbBackward";
			this.rbBackward.Size = new System.Drawing.Size(95, 17);
			this.rbBackward.TabIndex = 2;
			this.rbBackward.TabStop = true;
			this.rbBackward.Text = "Backward only";
			this.rbBackward.UseVisualStyleBackColor = true;
			this.rbBackward.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// rbForward
			// 
			this.rbForward.AutoSize = true;
			this.rbForward.Location = new System.Drawing.Point(15, 42);
			this.rbForward.Name = "rbForward";
			this.rbForward.Size = new System.Drawing.Size(85, 17);
			this.rbForward.TabIndex = 1;
			this.rbForward.TabStop = true;
			this.rbForward.Text = "Forward only";
			this.rbForward.UseVisualStyleBackColor = true;
			this.rbForward.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// rbEntireScope
			// 
			this.rbEntireScope.AutoSize = true;
			this.rbEntireScope.Checked = true;
			this.rbEntireScope.Location = new System.Drawing.Point(16, 19);
			this.rbEntireScope.Name = "rbEntireScope";
			this.rbEntireScope.Size = new System.Drawing.Size(84, 17);
			this.rbEntireScope.TabIndex = 0;
			this.rbEntireScope.TabStop = true;
			this.rbEntireScope.Text = "Entire scope";
			this.rbEntireScope.UseVisualStyleBackColor = true;
			this.rbEntireScope.Click += new System.EventHandler(this.DlgControl_Click);
			// 
			// FindInGridDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(470, 274);
			this.Controls.Add(this.gbDirection);
			this.Controls.Add(this.gbScope);
			this.Controls.Add(this.gbOptions);
			this.Controls.Add(this.btnFindAll);
			this.Controls.Add(this.cbText);
			this.Controls.Add(this.lblFindText);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnFind);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FindInGridDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Find Text in Grid";
			this.TopMost = true;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FindInGridDlg_FormClosed);
			this.gbOptions.ResumeLayout(false);
			this.gbOptions.PerformLayout();
			this.gbScope.ResumeLayout(false);
			this.gbScope.PerformLayout();
			this.gbDirection.ResumeLayout(false);
			this.gbDirection.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
