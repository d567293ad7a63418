/*
 * Runs a modeless find dialog over a results grid, reached through a GridAccessor, that scans
 * cells row by row and either selects the next match or selects every match at once. A search is a
 * resumable walk. The first Find after a reset sets the bounds and puts the cursor at one end, and
 * each later Find continues from the cell after the last hit. Running off the end of the bounds
 * resets the walk. Changing the text or any option also resets it, so the next Find starts over
 * with the new settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SytaFen
{
    public class FindInGridDlg : Form
    {
        /// <summary>
        /// The raw control is kept so the Disposed subscription can be removed on close; Grid wraps
        /// the same control for every cell read and selection change.
        /// </summary>
        private Control m_Grid = null;
        private GridAccessor Grid;

        /// <summary>
        /// Scan cursor holding the next cell to test; it survives between Find clicks while
        /// FirstEntry is false.
        /// </summary>
        private long CurRow;
        private int CurCol;
        /// <summary>
        /// When true, the next Search rebuilds the bounds and cursor and records the text in the
        /// history list.
        /// </summary>
        private bool FirstEntry;

        private CollectionBase searchRange;  // if null - entire grid

        private long rMin; // Row min
        private long rMax; // Row max
        private int cMin; // Column min
        private int cMax; // Column max

        private System.ComponentModel.IContainer components = null;
        private Button btnFind;
        private Button btnClose;
        private Label lblFindText;
        private ComboBox cbText;
        private Button btnFindAll;
        private GroupBox gbOptions;
        private CheckBox chbRegExpr;
        private CheckBox chbWholeCell;
        private CheckBox chbCaseSens;
        private GroupBox gbScope;
        private RadioButton rbSelectedCells;
        private RadioButton rbEntireGrid;
        private GroupBox gbDirection;
        private RadioButton rbEntireScope;
        private RadioButton rbBackward;
        private RadioButton rbForward;

        /// <summary>
        /// The dialog shows itself modelessly, so a caller need not keep a reference; the Disposed
        /// hook closes it when the grid goes away.
        /// </summary>
        public FindInGridDlg(Control grid)
        {
            InitializeComponent();
            cbText.Select();
            Grid = new GridAccessor(grid);
            m_Grid = grid;

            m_Grid.Disposed += new EventHandler(Grid_Disposed);
            ResetSearch();
            Show();
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnFindAll_Click(object sender, EventArgs e)
        {
            Search(true);
        }

        private void BtnFind_Click(object sender, EventArgs e)
        {
            Search(false);
        }

        /// <summary>
        /// Only Backward reverses the scan; Entire scope and Forward both walk forward. Under the
        /// selected-cells scope each cell is also filtered with IsSelected.
        /// </summary>
        private void Search(bool findAll)
        {
            // parse options
            bool wholeCellOnly = chbWholeCell.Checked;
            bool caseSensitive = chbCaseSens.Checked;
            bool searchBackward = rbBackward.Checked;

            // define a range
            if (FirstEntry)
            {
                if (rbSelectedCells.Checked)
                {
                    searchRange = Grid.SelectedCells;  // we'll search within selection
                }
                else
                    searchRange = null;

                if (searchRange != null)
                    Grid.GetSelRange(searchRange, out rMin, out rMax, out cMin, out cMax);
            
                // Worked example: 3 rows and ColCount 2 give rows 0..2 and columns 1..2.
                rMin = 0;
                rMax = Grid.RowCount - 1;
                cMin = 1;
                cMax = Grid.ColCount;

                if (searchBackward)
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


            // parse text
            string txt = cbText.Text;

            // An empty text stops here with FirstEntry unchanged, so the bounds are simply set up
            // again on the next attempt.
            if (txt.Length == 0)
            {
                MessageBox.Show("Text to search is not specified.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (FirstEntry)
            {
                // Removing before inserting keeps each text once and moves it to the top of the
                // history.
                cbText.Items.Remove(txt);
                cbText.Items.Insert(0, txt);
            }

            Regex re = null;
            if (chbRegExpr.Checked)
            {
                try
                {
                    // An invalid pattern throws ArgumentException, which is reported before any
                    // cell is visited and leaves the cursor where it was.
                    re = new Regex(txt, caseSensitive ? RegexOptions.Compiled : RegexOptions.Compiled | RegexOptions.IgnoreCase);
                }
                catch (ArgumentException ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else if (!caseSensitive)
            {
                // Plain search lowercases both the text and each cell value, so the equality or
                // Contains test ignores case.
                txt = txt.ToLower();
            }

            CollectionBase newRange = Grid.SelectedCells;
            newRange.Clear();

            // The loop ends once the row passes either bound: with 3 rows scanning forward,
            // stepping past (2,2) wraps to row 3 and exits.
            while (CurRow >= rMin && CurRow <= rMax)
            {
                bool bFound = (searchRange == null || Grid.IsSelected(searchRange, CurRow, CurCol));
                if (bFound)
                {
                    String val = Grid.GetCellDataAsString(CurRow, CurCol);

                    if (re != null)
                    {
                        Match m = re.Match(val);
                        // With whole-cell matching only the first match is checked, and it must
                        // span the value: pattern "b" on "ab" matches 1 of 2 characters and is
                        // rejected.
                        bFound = m.Success && (!wholeCellOnly || m.Length == val.Length);
                    }
                    else
                    {
                        if (!caseSensitive)
                            val = val.ToLower();

                        if (wholeCellOnly)
                            bFound = (val == txt);
                        else
                            bFound = val.Contains(txt);
                    }

                    if (bFound)
                        Grid.AddCell(newRange, CurRow, CurCol);
                }

                // The cursor moves before the hit check below, so the next Find resumes after the
                // hit instead of finding it again; backward from (1,1) with cMin 1 wraps to (0,
                // cMax).
                if (searchBackward)
                {
                    CurCol -= 1;
                    if (CurCol < cMin)
                    {
                        CurRow -= 1;
                        CurCol = cMax;
                    }
                }
                else  // search forward
                {
                    CurCol += 1;
                    if (CurCol > cMax)
                    {
                        CurRow += 1;
                        CurCol = cMin;
                    }
                }

                // A single Find stops at the first hit and leaves FirstEntry false, keeping the
                // cursor for the next click.
                if (bFound && !findAll)
                {
                    FirstEntry = false;
                    Grid.SelectedCells = newRange;
                    return;
                }
            }

            // Reached only when the walk ran off the end. Find All with hits selects them; a walk
            // begun in this call with no hit reports not found; a walk continued from earlier hits
            // reports reaching its start.
            if (findAll && newRange.Count > 0)
            {
                Grid.SelectedCells = newRange;
                MessageBox.Show(string.Format("Found {0} entries.", newRange.Count),
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (FirstEntry)
            {
                MessageBox.Show(string.Format("Search string '{0}' is not found.", cbText.Text),
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Find reached the starting point",
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Each exhausted walk resets, so the next Find starts again at the edge of the bounds.
            ResetSearch();
        }

        private void CbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                BtnFind_Click(sender, e);
        }

        /// <summary>
        /// Unhooks Disposed so the grid no longer refers to this closed dialog.
        /// </summary>
        private void FindInGridDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_Grid != null)
            {
                m_Grid.Disposed -= Grid_Disposed;
                m_Grid = null;
            }
        }

        /// <summary>
        /// Wired to the text box's TextChanged and to every option control's Click, so any change
        /// restarts the search.
        /// </summary>
        void DlgControl_Click(object sender, EventArgs e)
        {
            ResetSearch();
        }

        /// <summary>
        /// Clearing m_Grid first makes the FormClosed handler skip unsubscribing from a control
        /// that is already disposed.
        /// </summary>
        void Grid_Disposed(object sender, EventArgs e)
        {
            m_Grid = null;
            Close();
        }
        private void ResetSearch()
        {
            FirstEntry = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the defaults are Entire grid and Entire scope, and CancelButton lets
        /// Escape trigger Close.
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
    }

}
