namespace SelsaTo
{
	partial class SimulationView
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
			this.SimulationViewUpdateButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// SimulationViewUpdateButton
			// 
			this.SimulationViewUpdateButton.AutoSize = true;
			this.SimulationViewUpdateButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.SimulationViewUpdateButton.Location = new System.Drawing.Point(0, 443);
			this.SimulationViewUpdateButton.Name = "SimulationViewUpdateButton";
			this.SimulationViewUpdateButton.Size = new System.Drawing.Size(630, 23);
			this.SimulationViewUpdateButton.TabIndex = 0;
			this.SimulationViewUpdateButton.TabStop = false;
			this.SimulationViewUpdateButton.Text = global::SelsaTo.Properties.Resources.SimulationViewUpdateButtonText;
			this.SimulationViewUpdateButton.UseVisualStyleBackColor = true;
			this.SimulationViewUpdateButton.Click += new System.EventHandler(this.SimulationViewUpdateButton_Click);
			// 
			// SimulationView
			// 
			this.Controls.Add(this.SimulationViewUpdateButton);
			this.Name = "SimulationView";
			this.Size = new System.Drawing.Size(630, 466);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SimulationView_MouseUp);
			this.DoubleBuffered = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}
}
