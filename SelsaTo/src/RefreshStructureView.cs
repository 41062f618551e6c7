using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System;
using System.Windows.Forms;

namespace SelsaTo
{
	/// <summary>
	/// Provides argument data for <see cref="StructureRefreshEventHandler"/> events.
	/// </summary>
	public class StructureRefreshEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets whether or not the passive mode should be ignored.
		/// Some events refreshing the structure view need to be executed disregarding the passive mode.
		/// This flag allows to specify exactly those cases.
		/// </summary>
		public bool IgnorePassiveMode { get; set; } = false;
	}
	
    /// <summary>
    /// Encapsulates a copy of the match control that is used to replace the tree-view
    /// when the StructureView is in passive mode.
    /// </summary>
    class RefreshStructureView : UserControl
    {
        /// <summary>
        /// Creates a new instance of <see cref="RefreshStructureView"/>.
        /// </summary>
        public RefreshStructureView() { }

        /// <summary>
        /// Initializes the <see cref="RefreshStructureView"/>.
        /// </summary>
        /// <param name="structureView">The structureView to which this <see cref="RefreshStructureView"/> belongs.</param>
        public void Initialize(IStructureRefresh structureView)
        {
            // Builds the button here rather than in the constructor, so nothing exists until
            // Initialize runs.
            if (RefreshButton == null)
                InitializeComponent();

            // In the first execution of this method the parent will be null.
            // This still required to set other values, so the parent will be checked here.
            if (Parent != null)
            {
                Parent.SizeChanged += ParentSizeChanged;
                // DoResize reads Parent.Size, so it may only run once a parent is set.
                DoResize();
            }

            this.m_structureView = structureView;

			// This event is raised on changes of the structure view content
			// to show/hide the refresh button.
            this.m_structureView.OnRefresh += this.OnRefresh;

            this.RefreshButton.Enabled = true;

            // Sets the initial visibility straight away. IgnorePassiveMode defaults to false, so
            // passive mode is honoured.
            OnRefresh(null, new StructureRefreshEventArgs());
        }

        void OnRefresh(object sender, StructureRefreshEventArgs e)
        {
            Document document = SpaceClaim.Api.V251.Window.ActiveWindow?.Document;
            SimulationController solver = document != null ? StructureUtils.TryGetSimulationController(document) : null;
            // The overlay is visible only when the active document has a simulation controller in
            // passive mode and the event does not override it. With no document or no controller
            // it is hidden.
            if (solver != null && solver.IsInPassiveMode && !e.IgnorePassiveMode)
            {
                // Show the refresh button
                Show();
                // Brought to the front so it covers the tree view it replaces.
                BringToFront();
            }
            else
            {
                // Do not show the refresh button in Active Mode
                Hide();
                SendToBack();
            }
        }

        void InitializeComponent()
        {
            RefreshButton = new Button();
            SuspendLayout();

            SynchronizeStructureView.CreateLargeButtonProperties(
                RefreshButton,
                Properties.Resources.SimulationStructureRefresh,
                "RefreshTreeViewButton",
                string.Format(Resources.PassiveModeRefreshText, Environment.NewLine));

            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(RefreshButton,
                string.Format(Resources.PassiveModeRefreshHint, Environment.NewLine));

            RefreshButton.Click += RefreshButton_Click;

            BackColor = System.Drawing.SystemColors.MenuHighlight;
            Controls.Add(RefreshButton);
            Name = "RefreshStructureView";
            ResumeLayout(false);
        }

        /// <summary>
		/// Changes the size of this user control to match the parent's exactly.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        void ParentSizeChanged(object sender, EventArgs e)
        {
            DoResize();
        }

        void DoResize()
        {
            SuspendLayout();
            var parent = Parent;
            Size = parent.Size;
            // The button fills the whole control, so any click on the overlay triggers a refresh.
            RefreshButton.Size = parent.Size;
            ResumeLayout(false);
        }

		/// <summary>
		/// Action is caled when the <see cref="RefreshButton"/> button is pressed.
		/// </summary>
		/// <param name="sender">The button being clicked.</param>
		/// <param name="e">The (empty) event arguments.</param>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // Without an active simulation the click does nothing and the overlay stays visible.
            if (
				SimulationController.ActiveSimulationOrNull != null 
				&& m_structureView != null
			) {
                m_structureView?.RefreshStructure();

                // After using the refresh button, hide it.
                Hide();
                SendToBack();
            }
        }
        
        Button RefreshButton;
        IStructureRefresh m_structureView;
    }
}
