namespace SelsaTo.Gui
{
  partial class Matrix4x4EditingControl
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

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.Matrix = new System.Windows.Forms.DataGridView();
      this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      ((System.ComponentModel.ISupportInitialize)(this.Matrix)).BeginInit();
      this.SuspendLayout();
      // 
      // Matrix
      // 
      this.Matrix.AllowUserToAddRows = false;
      this.Matrix.AllowUserToDeleteRows = false;
      this.Matrix.AllowUserToResizeColumns = false;
      this.Matrix.AllowUserToResizeRows = false;
      this.Matrix.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.Matrix.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.Matrix.ColumnHeadersVisible = false;
      this.Matrix.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
      this.Column1,
      this.Column2,
      this.Column3,
      this.Column4});
      this.Matrix.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Matrix.Location = new System.Drawing.Point(0, 0);
      this.Matrix.Name = "Matrix";
      this.Matrix.RowHeadersVisible = false;
      this.Matrix.Size = new System.Drawing.Size(150, 150);
      this.Matrix.TabIndex = 0;
      // 
      // Column1
      // 
      this.Column1.HeaderText = "Column1";
      this.Column1.Name = "Column1";
      this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      // 
      // Column2
      // 
      this.Column2.HeaderText = "Column2";
      this.Column2.Name = "Column2";
      this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      // 
      // Column3
      // 
      this.Column3.HeaderText = "Column3";
      this.Column3.Name = "Column3";
      this.Column3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      // 
      // Column4
      // 
      this.Column4.HeaderText = "Column4";
      this.Column4.Name = "Column4";
      this.Column4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
      // 
      // Matrix4x4EditingControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.Matrix);
      this.Name = "Matrix4x4EditingControl";
      ((System.ComponentModel.ISupportInitialize)(this.Matrix)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.DataGridView Matrix;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
  }
}
