/*
 * A full-size button shown in the structure panel when no simulation is active. Clicking it
 * activates the plugin and asks the parent StructureViewWrapper to update which view is visible.
 * The button is built only in Initialize, so the constructor leaves SyncButton null. Its Enabled
 * state starts from LicenseControl.IsBasicEnabled and then follows LicenseControl.Changed events.
 * While a parent exists, the control and the button are resized to match it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SelsaTo
{
	#region Class

	#region Constructors

	internal class SynchronizeStructureView : UserControl
	{
		private Button SyncButton;

		public SynchronizeStructureView()
		{

		}

		public void Initialize()
		{
			InitializeComponent();
			// With no parent at this point, neither resize tracking nor the first resize happens.
			if (Parent != null)
			{
				Parent.SizeChanged += ParentSizeChanged;
				DoResize();
			}
			SyncButton.Enabled = LicenseControl.IsBasicEnabled;
			LicenseControl.Changed += LicenseControl_Unlocked;
		}
		#endregion

		#region private functions

		private void InitializeComponent()
		{
			this.SyncButton = new Button();
			this.SuspendLayout();
			CreateLargeButtonProperties(SyncButton, Properties.Resources.ActivateSimulationBigImage, "SyncButton", Properties.Resources.ActivateForSimulationText);
			SyncButton.Click += SyncButton_Click;
			BackColor = Color.FromKnownColor(KnownColor.MenuHighlight);
			Controls.Add(SyncButton);
			Name = "SynchronizeStructureView";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Sets up a flat 150 by 150 button with the image above bottom-aligned text, anchored on
		/// all sides. In this control DoResize later sets it to the parent's size.
		/// </summary>
		public static void CreateLargeButtonProperties(Button button, Bitmap image, string name, string text)
		{
			button.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right);
			button.BackColor = Color.FromKnownColor(KnownColor.Control);
			button.FlatAppearance.BorderSize = 0;
			button.FlatStyle = FlatStyle.Flat;
			button.Image = image;
			button.Location = new Point(0, 0);
			button.Name = name;
			button.Size = new Size(150, 150);
			button.TabIndex = 0;
			button.Text = text;
			button.TextAlign = ContentAlignment.BottomCenter;
			button.TextImageRelation = TextImageRelation.ImageAboveText;
			button.UseVisualStyleBackColor = false;
		}

		private void ParentSizeChanged(object sender, EventArgs e)
		{
			DoResize();
		}

		private void DoResize()
		{
			SuspendLayout();
			Control parent = Parent;
			Size = parent.Size;
			// The button is sized to fill the whole parent, just like this control.
			SyncButton.Size = parent.Size;
			ResumeLayout(false);
		}

		private void SyncButton_Click(object sender, EventArgs e)
		{
			// Only acts while no simulation is active, so clicking again after activation does
			// nothing.
			if (SelsaTo.SimulationController.ActiveSimulationOrNull == null)
			{
				SelsaTo.SimulationController.ActivatePlugin(null, false, false);
				// A parent of another type gives null, and then the visibility update is skipped.
				StructureViewWrapper wrapper = (this.Parent as StructureViewWrapper);
				if (wrapper != null)
					wrapper.UpdateView();
			}
		}

		private void LicenseControl_Unlocked(object sender, LicenseControl.LicenseEventArgs e)
		{
			// Only Unlocked and Locked change the button. Any other status leaves Enabled as it
			// is.
			if(e.ChangeStatus == LicenseControl.LicenseChangeStatus.Unlocked)
			{
				SyncButton.Enabled = true;
			}
			else if(e.ChangeStatus == LicenseControl.LicenseChangeStatus.Locked)
			{
				SyncButton.Enabled = false;
			}
		}

		#endregion
	}

	#endregion
}
