namespace SytaFen
{
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;

	partial class GridColumnsPane
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private BindingSource gridColumnsBindingSource;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gbOptions = new System.Windows.Forms.GroupBox();
			this.rbRegularExpr = new System.Windows.Forms.RadioButton();
			this.rbContains = new System.Windows.Forms.RadioButton();
			this.rbStartWith = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.chbFocusedGrid = new System.Windows.Forms.CheckBox();
			this.chbCurDoc = new System.Windows.Forms.CheckBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.columnsGrid = new System.Windows.Forms.DataGridView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.edFilter = new System.Windows.Forms.TextBox();
			this.lblFilter = new System.Windows.Forms.Label();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.timerRefresh = new System.Windows.Forms.Timer(this.components);
			this.gridColumnsBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.DocumentName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.gridIndexDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nullableDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.gridDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.gbOptions.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridColumnsBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// gbOptions
			// 
			this.gbOptions.AutoSize = true;
			this.gbOptions.Controls.Add(this.rbRegularExpr);
			this.gbOptions.Controls.Add(this.rbContains);
			this.gbOptions.Controls.Add(this.rbStartWith);
			this.gbOptions.Controls.Add(this.label2);
			this.gbOptions.Controls.Add(this.chbFocusedGrid);
			this.gbOptions.Controls.Add(this.chbCurDoc);
			this.gbOptions.Dock = System.Windows.Forms.DockStyle.Right;
			this.gbOptions.Location = new System.Drawing.Point(554, 4);
			this.gbOptions.Name = "gbOptions";
			this.gbOptions.Padding = new System.Windows.Forms.Padding(10);
			this.gbOptions.Size = new System.Drawing.Size(154, 269);
			this.gbOptions.TabIndex = 2;
			this.gbOptions.TabStop = false;
			this.gbOptions.Text = "Additional Filters";
			// 
			// rbRegularExpr
			// 
			this.rbRegularExpr.AutoSize = true;
			this.rbRegularExpr.Location = new System.Drawing.Point(13, 155);
			this.rbRegularExpr.Name = "rbRegularExpr";
			this.rbRegularExpr.Size = new System.Drawing.Size(115, 17);
			this.rbRegularExpr.TabIndex = 5;
			this.rbRegularExpr.Text = "Regular expression";
			this.rbRegularExpr.UseVisualStyleBackColor = true;
			this.rbRegularExpr.CheckedChanged += new System.EventHandler(this.RbStartWith_CheckedChanged);
			// 
			// rbContains
			// 
			this.rbContains.AutoSize = true;
			this.rbContains.Location = new System.Drawing.Point(13, 132);
			this.rbContains.Name = "rbContains";
			this.rbContains.Size = new System.Drawing.Size(66, 17);
			this.rbContains.TabIndex = 4;
			this.rbContains.Text = "Contains";
			this.rbContains.UseVisualStyleBackColor = true;
			this.rbContains.CheckedChanged += new System.EventHandler(this.RbStartWith_CheckedChanged);
			// 
			// rbStartWith
			// 
			this.rbStartWith.AutoSize = true;
			this.rbStartWith.Checked = true;
			this.rbStartWith.Location = new System.Drawing.Point(13, 109);
			this.rbStartWith.Name = "rbStartWith";
			this.rbStartWith.Size = new System.Drawing.Size(74, 17);
			this.rbStartWith.TabIndex = 3;
			this.rbStartWith.TabStop = true;
			this.rbStartWith.Text = "Starts with";
			this.rbStartWith.UseVisualStyleBackColor = true;
			this.rbStartWith.CheckedChanged += new System.EventHandler(this.RbStartWith_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(13, 91);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(92, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Matching method:";
			// 
			// chbFocusedGrid
			// 
			this.chbFocusedGrid.AutoSize = true;
			this.chbFocusedGrid.Location = new System.Drawing.Point(13, 49);
			this.chbFocusedGrid.Name = "chbFocusedGrid";
			this.chbFocusedGrid.Size = new System.Drawing.Size(98, 17);
			this.chbFocusedGrid.TabIndex = 1;
			this.chbFocusedGrid.Text = "Active grid only";
			this.chbFocusedGrid.UseVisualStyleBackColor = true;
			this.chbFocusedGrid.CheckedChanged += new System.EventHandler(this.ChbFocusedGrid_CheckedChanged);
			// 
			// chbCurDoc
			// 
			this.chbCurDoc.AutoSize = true;
			this.chbCurDoc.Checked = true;
			this.chbCurDoc.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbCurDoc.Location = new System.Drawing.Point(13, 26);
			this.chbCurDoc.Name = "chbCurDoc";
			this.chbCurDoc.Size = new System.Drawing.Size(128, 17);
			this.chbCurDoc.TabIndex = 0;
			this.chbCurDoc.Text = "Active document only";
			this.chbCurDoc.UseVisualStyleBackColor = true;
			this.chbCurDoc.CheckedChanged += new System.EventHandler(this.ChbCurDoc_CheckedChanged);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.columnsGrid);
			this.panel2.Controls.Add(this.panel1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(4, 4);
			this.panel2.Name = "panel2";
			this.panel2.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
			this.panel2.Size = new System.Drawing.Size(550, 269);
			this.panel2.TabIndex = 3;
			// 
			// columnsGrid
			// 
			this.columnsGrid.AllowUserToAddRows = false;
			this.columnsGrid.AllowUserToDeleteRows = false;
			this.columnsGrid.AutoGenerateColumns = false;
			this.columnsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.columnsGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.columnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.columnsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DocumentName,
            this.gridIndexDataGridViewTextBoxColumn,
            this.Column,
            this.columnNameDataGridViewTextBoxColumn,
            this.columnTypeDataGridViewTextBoxColumn,
            this.nullableDataGridViewCheckBoxColumn,
            this.gridDataGridViewTextBoxColumn});
			this.columnsGrid.DataSource = this.gridColumnsBindingSource;
			this.columnsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.columnsGrid.Location = new System.Drawing.Point(0, 27);
			this.columnsGrid.Name = "columnsGrid";
			this.columnsGrid.ReadOnly = true;
			this.columnsGrid.RowHeadersVisible = false;
			this.columnsGrid.Size = new System.Drawing.Size(542, 242);
			this.columnsGrid.TabIndex = 2;
			this.columnsGrid.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ColumnsGrid_ColumnHeaderMouseClick);
			this.columnsGrid.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.ColumnsGrid_DataBindingComplete);
			this.columnsGrid.DoubleClick += new System.EventHandler(this.ColumnsGrid_DoubleClick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.edFilter);
			this.panel1.Controls.Add(this.lblFilter);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(542, 27);
			this.panel1.TabIndex = 1;
			// 
			// edFilter
			// 
			this.edFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edFilter.Location = new System.Drawing.Point(61, 0);
			this.edFilter.Name = "edFilter";
			this.edFilter.Size = new System.Drawing.Size(481, 20);
			this.edFilter.TabIndex = 1;
			this.edFilter.TextChanged += new System.EventHandler(this.edFilterChanged);
			// 
			// lblFilter
			// 
			this.lblFilter.Location = new System.Drawing.Point(0, -1);
			this.lblFilter.Name = "lblFilter";
			this.lblFilter.Size = new System.Drawing.Size(69, 20);
			this.lblFilter.TabIndex = 0;
			this.lblFilter.Text = "Name filter:";
			this.lblFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.DataPropertyName = "Grid";
			this.dataGridViewTextBoxColumn1.HeaderText = "Grid";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.Visible = false;
			// 
			// timerRefresh
			// 
			this.timerRefresh.Interval = 500;
			this.timerRefresh.Tick += new System.EventHandler(this.TimerRefresh_Tick);
			// 
			// gridColumnsBindingSource
			// 
			this.gridColumnsBindingSource.DataSource = typeof(SytaFen.ColumnInfo);
			// 
			// DocumentName
			// 
			this.DocumentName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.DocumentName.DataPropertyName = "DocumentName";
			this.DocumentName.HeaderText = "Document";
			this.DocumentName.Name = "DocumentName";
			this.DocumentName.ReadOnly = true;
			this.DocumentName.Width = 81;
			// 
			// gridIndexDataGridViewTextBoxColumn
			// 
			this.gridIndexDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.gridIndexDataGridViewTextBoxColumn.DataPropertyName = "GridIndex";
			this.gridIndexDataGridViewTextBoxColumn.HeaderText = "Grid #";
			this.gridIndexDataGridViewTextBoxColumn.Name = "gridIndexDataGridViewTextBoxColumn";
			this.gridIndexDataGridViewTextBoxColumn.ReadOnly = true;
			this.gridIndexDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			this.gridIndexDataGridViewTextBoxColumn.Width = 70;
			// 
			// Column
			// 
			this.Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.Column.DataPropertyName = "ColumnIndex";
			this.Column.HeaderText = "Column #";
			this.Column.Name = "Column";
			this.Column.ReadOnly = true;
			this.Column.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			this.Column.Width = 85;
			// 
			// columnNameDataGridViewTextBoxColumn
			// 
			this.columnNameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnNameDataGridViewTextBoxColumn.DataPropertyName = "ColumnName";
			this.columnNameDataGridViewTextBoxColumn.HeaderText = "Column Name";
			this.columnNameDataGridViewTextBoxColumn.MinimumWidth = 150;
			this.columnNameDataGridViewTextBoxColumn.Name = "columnNameDataGridViewTextBoxColumn";
			this.columnNameDataGridViewTextBoxColumn.ReadOnly = true;
			this.columnNameDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// columnTypeDataGridViewTextBoxColumn
			// 
			this.columnTypeDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.columnTypeDataGridViewTextBoxColumn.DataPropertyName = "ColumnType";
			this.columnTypeDataGridViewTextBoxColumn.HeaderText = "Type";
			this.columnTypeDataGridViewTextBoxColumn.Name = "columnTypeDataGridViewTextBoxColumn";
			this.columnTypeDataGridViewTextBoxColumn.ReadOnly = true;
			this.columnTypeDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			this.columnTypeDataGridViewTextBoxColumn.Width = 56;
			// 
			// nullableDataGridViewCheckBoxColumn
			// 
			this.nullableDataGridViewCheckBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.nullableDataGridViewCheckBoxColumn.DataPropertyName = "Nullable";
			this.nullableDataGridViewCheckBoxColumn.HeaderText = "Nullable";
			this.nullableDataGridViewCheckBoxColumn.Name = "nullableDataGridViewCheckBoxColumn";
			this.nullableDataGridViewCheckBoxColumn.ReadOnly = true;
			this.nullableDataGridViewCheckBoxColumn.Width = 51;
			// 
			// gridDataGridViewTextBoxColumn
			// 
			this.gridDataGridViewTextBoxColumn.DataPropertyName = "Grid";
			this.gridDataGridViewTextBoxColumn.HeaderText = "Grid";
			this.gridDataGridViewTextBoxColumn.Name = "gridDataGridViewTextBoxColumn";
			this.gridDataGridViewTextBoxColumn.ReadOnly = true;
			this.gridDataGridViewTextBoxColumn.Visible = false;
			// 
			// GridColumnsPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.gbOptions);
			this.Name = "GridColumnsPane";
			this.Padding = new Padding(4, 4, 4, 4);
			this.Size = new System.Drawing.Size(712, 277);
			this.gbOptions.ResumeLayout(false);
			this.gbOptions.PerformLayout();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridColumnsBindingSource)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private GroupBox gbOptions;
		private Label label2;
		private CheckBox chbFocusedGrid;
		private CheckBox chbCurDoc;
		private RadioButton rbRegularExpr;
		private RadioButton rbContains;
		private RadioButton rbStartWith;
		private Panel panel2;
		private DataGridView columnsGrid;
		private Panel panel1;
		private TextBox edFilter;
		private Label lblFilter;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private Timer timerRefresh;
		private DataGridViewTextBoxColumn DocumentName;
		private DataGridViewTextBoxColumn gridIndexDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn Column;
		private DataGridViewTextBoxColumn columnNameDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn columnTypeDataGridViewTextBoxColumn;
		private DataGridViewCheckBoxColumn nullableDataGridViewCheckBoxColumn;
		private DataGridViewTextBoxColumn gridDataGridViewTextBoxColumn;
	}
}
