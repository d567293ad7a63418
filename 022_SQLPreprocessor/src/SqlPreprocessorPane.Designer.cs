namespace SQLPreprocessor
{
  partial class SqlPreprocessorPane
  {
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
	{
	  if (disposing && (components != null))
	  {
		components.Dispose();
	  }
	  base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
	  this.components = new System.ComponentModel.Container();
	  this.pnlHeader = new System.Windows.Forms.Panel();
	  this.chbNotExecOnErrors = new System.Windows.Forms.CheckBox();
	  this.lblHeader = new System.Windows.Forms.Label();
	  this.chbActive = new System.Windows.Forms.CheckBox();
	  this.gridValues = new System.Windows.Forms.DataGridView();
	  this.varDataBindingSource = new System.Windows.Forms.BindingSource(this.components);
	  this.splitContainer = new System.Windows.Forms.SplitContainer();
	  this.memoLog = new System.Windows.Forms.RichTextBox();
	  this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
	  this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
	  this.pnlHeader.SuspendLayout();
	  ((System.ComponentModel.ISupportInitialize)(this.gridValues)).BeginInit();
	  ((System.ComponentModel.ISupportInitialize)(this.varDataBindingSource)).BeginInit();
	  ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
	  this.splitContainer.Panel1.SuspendLayout();
	  this.splitContainer.Panel2.SuspendLayout();
	  this.splitContainer.SuspendLayout();
	  this.SuspendLayout();
	  // 
	  // pnlHeader
	  // 
	  this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(211, 218, 237);
	  this.pnlHeader.Controls.Add(this.chbNotExecOnErrors);
	  this.pnlHeader.Controls.Add(this.lblHeader);
	  this.pnlHeader.Controls.Add(this.chbActive);
	  this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
	  this.pnlHeader.Location = new System.Drawing.Point(0, 0);
	  this.pnlHeader.Name = "pnlHeader";
	  this.pnlHeader.Size = new System.Drawing.Size(316, 53);
	  this.pnlHeader.TabIndex = 5;
	  // 
	  // chbNotExecOnErrors
	  // 
	  this.chbNotExecOnErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
	  this.chbNotExecOnErrors.AutoSize = true;
	  this.chbNotExecOnErrors.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
	  this.chbNotExecOnErrors.Checked = true;
	  this.chbNotExecOnErrors.CheckState = System.Windows.Forms.CheckState.Checked;
	  this.chbNotExecOnErrors.Location = new System.Drawing.Point(170, 27);
	  this.chbNotExecOnErrors.Name = "chbNotExecOnErrors";
	  this.chbNotExecOnErrors.Size = new System.Drawing.Size(143, 17);
	  this.chbNotExecOnErrors.TabIndex = 4;
	  this.chbNotExecOnErrors.Text = "Do not execute on errors";
	  this.chbNotExecOnErrors.UseVisualStyleBackColor = true;
	  // 
	  // lblHeader
	  // 
	  this.lblHeader.AutoSize = true;
	  this.lblHeader.Location = new System.Drawing.Point(3, 28);
	  this.lblHeader.Name = "lblHeader";
	  this.lblHeader.Padding = new System.Windows.Forms.Padding(3, 0, 0, 3);
	  this.lblHeader.Size = new System.Drawing.Size(80, 16);
	  this.lblHeader.TabIndex = 3;
	  this.lblHeader.Text = "Global defines:";
	  // 
	  // chbActive
	  // 
	  this.chbActive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
	  this.chbActive.AutoSize = true;
	  this.chbActive.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
	  this.chbActive.Checked = true;
	  this.chbActive.CheckState = System.Windows.Forms.CheckState.Checked;
	  this.chbActive.Location = new System.Drawing.Point(257, 7);
	  this.chbActive.Name = "chbActive";
	  this.chbActive.Size = new System.Drawing.Size(56, 17);
	  this.chbActive.TabIndex = 2;
	  this.chbActive.Text = "Active";
	  this.chbActive.UseVisualStyleBackColor = true;
	  // 
	  // gridValues
	  // 
	  this.gridValues.AutoGenerateColumns = false;
	  this.gridValues.BackgroundColor = System.Drawing.SystemColors.Window;
	  this.gridValues.BorderStyle = System.Windows.Forms.BorderStyle.None;
	  this.gridValues.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
	  this.gridValues.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
	  this.gridValues.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
		this.nameDataGridViewTextBoxColumn,
		this.valueDataGridViewTextBoxColumn});
	  this.gridValues.DataSource = this.varDataBindingSource;
	  this.gridValues.Dock = System.Windows.Forms.DockStyle.Fill;
	  this.gridValues.Location = new System.Drawing.Point(0, 0);
	  this.gridValues.Name = "gridValues";
	  this.gridValues.Size = new System.Drawing.Size(316, 251);
	  this.gridValues.TabIndex = 7;
	  // 
	  // varDataBindingSource
	  // 
	  this.varDataBindingSource.DataSource = typeof(SqlPreprocessorPane.VarData);
	  // 
	  // splitContainer
	  // 
	  this.splitContainer.BackColor = System.Drawing.Color.FromArgb(211, 218, 237);
	  this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
	  this.splitContainer.Location = new System.Drawing.Point(0, 53);
	  this.splitContainer.Name = "splitContainer";
	  this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
	  // 
	  // splitContainer.Panel1
	  // 
	  this.splitContainer.Panel1.Controls.Add(this.gridValues);
	  // 
	  // splitContainer.Panel2
	  // 
	  this.splitContainer.Panel2.Controls.Add(this.memoLog);
	  this.splitContainer.Size = new System.Drawing.Size(316, 516);
	  this.splitContainer.SplitterDistance = 251;
	  this.splitContainer.TabIndex = 8;
	  // 
	  // memoLog
	  // 
	  this.memoLog.BackColor = System.Drawing.Color.FromArgb(255, 251, 240);
	  this.memoLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
	  this.memoLog.Dock = System.Windows.Forms.DockStyle.Fill;
	  this.memoLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
	  this.memoLog.Location = new System.Drawing.Point(0, 0);
	  this.memoLog.Name = "memoLog";
	  this.memoLog.ReadOnly = true;
	  this.memoLog.Size = new System.Drawing.Size(316, 261);
	  this.memoLog.TabIndex = 0;
	  this.memoLog.Text = "";
	  // 
	  // nameDataGridViewTextBoxColumn
	  // 
	  this.nameDataGridViewTextBoxColumn.DataPropertyName = "name";
	  this.nameDataGridViewTextBoxColumn.HeaderText = "Variable / Macro";
	  this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
	  this.nameDataGridViewTextBoxColumn.Width = 130;
	  // 
	  // valueDataGridViewTextBoxColumn
	  // 
	  this.valueDataGridViewTextBoxColumn.DataPropertyName = "value";
	  this.valueDataGridViewTextBoxColumn.HeaderText = "Value";
	  this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
	  this.valueDataGridViewTextBoxColumn.Width = 130;
	  // 
	  // SqlPreprocessorPane
	  // 
	  this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	  this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	  this.BackColor = System.Drawing.SystemColors.Window;
	  this.ClientSize = new System.Drawing.Size(316, 569);
	  this.Controls.Add(this.splitContainer);
	  this.Controls.Add(this.pnlHeader);
	  this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
	  this.Name = "SqlPreprocessorPane";
	  this.Text = "SQL: Preprocessor";
	  this.pnlHeader.ResumeLayout(false);
	  this.pnlHeader.PerformLayout();
	  ((System.ComponentModel.ISupportInitialize)(this.gridValues)).EndInit();
	  ((System.ComponentModel.ISupportInitialize)(this.varDataBindingSource)).EndInit();
	  this.splitContainer.Panel1.ResumeLayout(false);
	  this.splitContainer.Panel2.ResumeLayout(false);
	  ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
	  this.splitContainer.ResumeLayout(false);
	  this.ResumeLayout(false);
	}

	private System.Windows.Forms.Panel pnlHeader;
	private System.Windows.Forms.CheckBox chbActive;
	private System.Windows.Forms.Label lblHeader;
	private System.Windows.Forms.DataGridView gridValues;
	private System.Windows.Forms.BindingSource varDataBindingSource;
	private System.Windows.Forms.SplitContainer splitContainer;
	private System.Windows.Forms.RichTextBox memoLog;
	private System.Windows.Forms.CheckBox chbNotExecOnErrors;
	private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
	private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;
  }
}
