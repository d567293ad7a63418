namespace SytaFen
{
    partial class FindInGridDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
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
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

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
