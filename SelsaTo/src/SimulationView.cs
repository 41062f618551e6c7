/*
 * A control that hosts a button docked to its bottom, created by the designer code. Both a
 * mouse-up on the control and a click on the button only move keyboard focus to this control.
 */
using System;
using System.Windows.Forms;

using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
	public partial class SimulationView : Control
	{
        #region Variables

        public Button SimulationViewUpdateButton;

        #endregion

		#region Constructors	

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SimulationView()
		{
			InitializeComponent();
		}

		#endregion

        #region Event Handling

        private void SimulationView_MouseUp(object sender, MouseEventArgs e)
        {
            Focus();
        }

		private void SimulationViewUpdateButton_Click(object sender, EventArgs e)
		{
            Focus();
		}
		
		#endregion

    }
}
