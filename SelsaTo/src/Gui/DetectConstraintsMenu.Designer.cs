namespace SelsaTo.Gui
{
    partial class DetectConstraintsMenu
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.FaceGrid = new System.Windows.Forms.DataGridView();
            this.IconColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.FaceAColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FaceBColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.FaceGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // FaceGrid
            // 
            this.FaceGrid.AllowUserToAddRows = false;
            this.FaceGrid.AllowUserToDeleteRows = false;
            this.FaceGrid.AllowUserToResizeRows = false;
            this.FaceGrid.BackgroundColor = System.Drawing.SystemColors.Control;
            this.FaceGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FaceGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.FaceGrid.ColumnHeadersVisible = false;
            this.FaceGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IconColumn,
            this.FaceAColumn,
            this.FaceBColumn});
            this.FaceGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.FaceGrid.Location = new System.Drawing.Point(0, 0);
            this.FaceGrid.Margin = new System.Windows.Forms.Padding(0);
            this.FaceGrid.Name = "FaceGrid";
            this.FaceGrid.ReadOnly = true;
            this.FaceGrid.RowHeadersVisible = false;
            this.FaceGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.FaceGrid.Size = new System.Drawing.Size(300, 300);
            this.FaceGrid.TabIndex = 0;
            this.FaceGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            // 
            // IconColumn
            // 
            this.IconColumn.Frozen = true;
            this.IconColumn.HeaderText = "IconColumn";
            this.IconColumn.Name = "IconColumn";
            this.IconColumn.ReadOnly = true;
            this.IconColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.IconColumn.Width = 25;
            // 
            // FaceAColumn
            // 
            this.FaceAColumn.Frozen = true;
            this.FaceAColumn.HeaderText = "FaceAColumn";
            this.FaceAColumn.Name = "FaceAColumn";
            this.FaceAColumn.ReadOnly = true;
            this.FaceAColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // FaceBColumn
            // 
            this.FaceBColumn.Frozen = true;
            this.FaceBColumn.HeaderText = "FaceBColumn";
            this.FaceBColumn.Name = "FaceBColumn";
            this.FaceBColumn.ReadOnly = true;
            this.FaceBColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DetectConstraintsMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.FaceGrid);
            this.MaximumSize = new System.Drawing.Size(10000, 10000);
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "DetectConstraintsMenu";
            this.Size = new System.Drawing.Size(300, 300);
            ((System.ComponentModel.ISupportInitialize)(this.FaceGrid)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView FaceGrid;
        private System.Windows.Forms.DataGridViewImageColumn IconColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn FaceAColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn FaceBColumn;

       


        #endregion
    }
}
