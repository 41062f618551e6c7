/*
 * Hosts the simulation structure view, the synchronize button view and the refresh view in one
 * UserControl. A single instance is created lazily by GetStructureView and placed in an Explorer
 * panel tab. The wrapper follows the active SimulationController: whenever it changes, the handler
 * is moved from the old controller's SynchronizedChanged to the new one, and UpdateView shows the
 * structure view when a simulation is active or the synchronize button otherwise.
 * ClearStructureView detaches every handler and drops the instance, so the next GetStructureView
 * builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using static SelsaTo.Extensibility.ModificationManager;
using Panel = SpaceClaim.Api.V251.Panel;

namespace SelsaTo
{
	internal class StructureViewWrapper : UserControl
	{
		#region Variables

		private delegate void UpdateViewDelgate();
		private SimulationStructureView m_simStructure = new SimulationStructureView();
		private SynchronizeStructureView m_syncView = new SynchronizeStructureView();
		private RefreshStructureView m_refreshView = new RefreshStructureView();

		#endregion

		#region Constructors

		/// <summary>
		/// Hooks up events and sets initial visibility, but not size: sizing needs Parent, which is
		/// only used later in InitializeComponents.
		/// </summary>
		public StructureViewWrapper()
		{
			Controls.Add(m_simStructure);
			Controls.Add(m_syncView);
			Controls.Add(m_refreshView);
			SimulationController.ActiveSimulationControllerChanged += OnNewSimulation;
			SimStructure.SimulationController = SimulationController.ActiveSimulationOrNull;
			if (SimStructure.SimulationController != null)
			{
				SimStructure.SimulationController.SynchronizedChanged += new EventHandler(OnSyncChanged);
			}

			UpdateView();
		}

		/// <summary>
		/// Dereferences Parent, so it can run only after this control has been added to a parent.
		/// It also passes the structure view to the refresh view, so these steps require the
		/// constructor to have finished.
		/// </summary>
		public void InitializeComponents()
		{
			Parent.SizeChanged += ParentSizeChanged;
			m_simStructure.InitializeComponent();
			m_refreshView.Initialize(m_simStructure);
			m_syncView.Initialize();

			DoResize();
		}

		#endregion

		#region Public Functions

		public void SetRenderRigidBodyCenter()
		{
			SimStructure.SetCenterRender();
		}

		public void Locate(List<ICustomObject> dos)
		{
			SimStructure.Locate(dos);
		}

		public bool CanDoSorting(SimulationStructureView.StructureMode mode)
		{
			return SimStructure.CanDoSorting(mode);
		}

		public bool CanDoCenterRender()
		{
			return SimStructure.CanDoCenterRender();
		}

		public bool IsSelectionCenterRenderSet()
		{
			return SimStructure.IsSelectionCenterRenderSet();
		}

		public void RenameSelection()
		{
			SimStructure.RenameSelection();
		}

		public BodyGroupWrapper GetParentOfCustomObject(CustomObject dos)
		{
			return SimStructure.GetParentOfCustomObject(dos);
		}

		#endregion

		#region Private Functions

		private void ParentSizeChanged(object sender, EventArgs e)
		{
			DoResize();
		}

		private void DoResize()
		{
			SuspendLayout();
			Control parent = Parent;
			Size = parent.Size;
			ResumeLayout(false);
		}

		private void OnNewSimulation(object sender, EventArgs e)
		{
			using (ScopeLogger logger = new ScopeLogger(null, "StructureViewWrapper.OnNewSimulation"))
			{
				if (SimStructure.SimulationController != null)
				{
					// A freshly created delegate can unsubscribe the earlier one because delegates
					// compare equal by target and method.
					SimStructure.SimulationController.SynchronizedChanged -= new EventHandler(OnSyncChanged);
				}

				SimStructure.SimulationController = SimulationController.ActiveSimulationOrNull;
				if (SimStructure.SimulationController != null)
				{
					SimStructure.SimulationController.SynchronizedChanged += new EventHandler(OnSyncChanged);
				}

				UpdateView();
			}
		}

		private void OnSyncChanged(object sender, EventArgs e)
		{
			// Invoke runs UpdateView on the control's UI thread and waits for it. Without a window
			// handle Invoke would throw, so the update is called directly instead.
			if (IsHandleCreated)
			{
				Invoke(new UpdateViewDelgate(UpdateView));
			}
			else
			{
				UpdateView();
			}
		}

		/// <summary>
		/// When a simulation is active, the structure is shown and the sync button hidden; the
		/// refresh view's visibility is left as it is. When none is active, both the structure and
		/// the refresh view are hidden and only the sync button is shown.
		/// </summary>
		public void UpdateView()
		{
			if (SimulationController.ActiveSimulationOrNull != null)
			{
				SuspendLayout();
				SimStructure.Show();
				SynchronizeButton.Hide();
				ResumeLayout(true);
			}
			else
			{
				SuspendLayout();
				SimStructure.Hide();
				RefreshButton.Hide();
				SynchronizeButton.Show();
				ResumeLayout(true);
			}
		}

		public SimulationStructureView SimStructure
		{
			get { return m_simStructure; }
		}

		public SynchronizeStructureView SynchronizeButton
		{
			get { return m_syncView; }
		}

		public RefreshStructureView RefreshButton
		{
			get { return m_refreshView; }
		}

		#endregion

		#region Private Structures

		/// <summary>
		/// The one shared instance returned by GetStructureView. ClearStructureView sets it back to
		/// null.
		/// </summary>
		private static StructureViewWrapper s_structureView;
        #endregion

        #region Static Functions

        public static StructureViewWrapper GetStructureView()
        {
            if (s_structureView == null)
            {
                s_structureView = new StructureViewWrapper();
                // Add the tab that holds the control

                PanelTab.Create(SimulationStructureViewCapsule.Command, s_structureView, Panel.Explorer);

                // This initialization requires s_structureView wrapper to be properly
                // setup and assigned to s_structureView field, hence we must call
                // this initialization after the wrapper is fully setup in the field.
                s_structureView.InitializeComponents();
            }

            return s_structureView;
        }

        public static void ClearStructureView()
        {
            if (s_structureView != null)
            {
                // Detaching the static ActiveSimulationControllerChanged handler stops the dropped
                // instance from receiving later controller changes and from being kept alive by
                // that event.
                SimulationController.ActiveSimulationControllerChanged -= s_structureView.OnNewSimulation;
                if (s_structureView.SimStructure.SimulationController != null)
                {
                    s_structureView.SimStructure.SimulationController.SynchronizedChanged -= new EventHandler(s_structureView.OnSyncChanged);
                }
                s_structureView.m_simStructure?.CleanUp();
                s_structureView = null;
            }
        }

        #endregion
    }
}
