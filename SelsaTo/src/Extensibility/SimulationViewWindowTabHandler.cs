using agxSDK;
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Main controls and form for the Simulation control tab.
    /// </summary>
    public class SimulationViewWindowTabHandler : DynamicsWindowTabHandler
    {
        private SimulationView m_view;
        private agxOSG.GraphicsWindow m_openglWindow;

        /// <summary>
        /// Initializes a new instance of the SimulationViewWindowTabHandler class.
        /// </summary>
        public SimulationViewWindowTabHandler()
            : base("SelsaTo.SimulationView",
                   () => Resources.SimulationViewText,
                   Resources.SimulationViewImage,
                   () => Resources.SimulationViewHint)
        {
            // The subscription to the static event is never removed, so this handler lives as long
            // as SimulationController and is refreshed on every active-controller change.
            SimulationController.ActiveSimulationControllerChanged += OnNewActiveSimulation;
        }

        /// <summary>
        /// Create the GUI of the Simulation control tab.
        /// </summary>
        /// <param name="simulationController">The simulation controller</param>
        /// <returns>A new Simulation control tab.</returns>
        protected override Control CreateForm(SimulationController simulationController)
        {
            // First, if this is not a new handler, close the old simulation from the OpenGL window before we close the active simulation
            // since the OpenGL window will take ownership over the Simulation. Otherwise we might get a resource collector core dump.
            if (m_openglWindow != null)
            {
                // Get rid of the simulation pointer so the next time we go into this windows, we wont be trying to access a deallocated simulation.
                Simulation openglSim = m_openglWindow.getActiveSimulation();
                // The window may have been created but never given a simulation, so there can be
                // nothing to remove.
                if (openglSim != null)
                {
                    m_openglWindow.removeSimulation(openglSim);
                }
            }

            // A fresh view and OpenGL window are made on every CreateForm call, and m_view and
            // m_openglWindow are replaced rather than reused.
            m_view = new SimulationView();
            m_view.SimulationViewUpdateButton.Click += new EventHandler(SimulationViewUpdate_Click);

            m_openglWindow = new agxOSG.GraphicsWindow();
            // The window is bound to this control's native handle. If init fails, no input or
            // paint handlers are attached, so the view never redraws itself.
            if (!m_openglWindow.init(m_view.Handle.ToInt64(), 1))
            {
                Logger.WarnUser(
                    document: null,
                    Resources.FailedToInitializeOpenGLWarning);
            }
            else
            {
                m_view.MouseMove += new MouseEventHandler(MouseEventsHandler);
                m_view.KeyDown += new KeyEventHandler(KeyEventHandler);
                m_view.Paint += new PaintEventHandler(PaintEventHandler);
            }

            // Update SimulationViewCapsule name
            ModificationManager.SimulationViewCapsule.Command.Text = Resources.SimulationViewUpdateText;
            // While the tab is open the toggle capsule's text and hint are relabelled as "update".
            // Closed() puts the toggle wording back.
            ModificationManager.SimulationViewCapsule.Command.Hint = Resources.SimulationViewUpdateHint;
            return m_view;
        }

        /// <summary>
        /// Called when the OpenGL window is closed.
        /// </summary>
        protected override void Closed()
        {
            // Update SimulationViewCapsule name
            ModificationManager.SimulationViewCapsule.Command.Text = Resources.SimulationViewCapsuleText;
            ModificationManager.SimulationViewCapsule.Command.Hint = Resources.SimulationViewCapsuleHint;
        }

        /// <summary>
        /// Method for removing a simulation from this simulation view window
        /// while sdk capsule should be kept.
        /// For example used for simulation split.
        /// </summary>
        /// <param name="simulation">the simulation to remove</param>
        public void RemoveSimulation(Simulation simulation)
        {
            // Before the first CreateForm there is no window, and the call does nothing.
            if (m_openglWindow != null)
            {
                m_openglWindow.removeSimulation(simulation);
            }
        }

        /// <summary>
        /// Method for updating the Simulation view window. If needed, removes the old one and sets a new one.
        /// </summary>
        public void UpdateSimulationWindow(bool forceFrame = true)
        {
            // Updates can arrive from events and capsules before any form exists, so this must be
            // a silent no-op.
            if (m_openglWindow == null)
            {
                return;
            }

            using (new ScopeLogger(null, LogLevel.Spam, "SimulationViewCapsule.UpdateSimulationWindow"))
            {
                // The controller is read once, so a change of active controller during this update
                // is picked up on the next call, not this one.
                SimulationController simulationContoller = SimulationController.ActiveSimulationOrNull;

                if (simulationContoller != null)
                {
                    // since we're calling into the simulation, it needs to be blocked from stepping

                    // if the controller is stepping inside the simulation, display cannot
                    // proceed as it will cause resource collector to crash
                    simulationContoller.RequestExclusiveSimulationAccess();

                    // This is set only when the displayed simulation is swapped, so that a swap
                    // forces a redraw even when forceFrame is false.
                    bool frame = false;

                    if (m_openglWindow.getActiveSimulation() != simulationContoller.Simulation)
                    {
                        // NOTE: we cannot call simulationWindow.setActiveSimulation() directly
                        // as that removes the current (different) active simulation from the agx simulation
                        Simulation oldSim = m_openglWindow.getActiveSimulation();
                        if (oldSim != null)
                        {
                            m_openglWindow.removeSimulation(oldSim);
                        }

                        // sanity check
                        if (simulationContoller.Simulation != null)
                        {
                            m_openglWindow.setActiveSimulation(simulationContoller.Simulation);
                        }
                        
                        // This is set even if the controller has no simulation, because the old
                        // one was still removed and the view must be redrawn empty.
                        frame = true;
                    }

                    // Drawing is skipped while the tab is hidden, though the simulation swap above
                    // still happens.
                    if (m_command.IsVisible && (forceFrame || frame))
                    {
                        // frame() runs while exclusive access is held. If it throws,
                        // RelinquishExclusiveSimulationAccess is not reached.
                        m_openglWindow.frame();
                    }

                    // the controller can now resume stepping the simulation
                    simulationContoller.RelinquishExclusiveSimulationAccess();

                }
                else
                {
                    // With no active controller, any simulation still shown is detached so the
                    // window holds no reference to it.
                    Simulation oldSim = m_openglWindow.getActiveSimulation();
                    bool frame = false;
                    if (oldSim != null)
                    {
                        m_openglWindow.removeSimulation(oldSim);
                        frame = true;
                    }

                    if (m_command.IsVisible && (forceFrame || frame))
                    {
                        m_openglWindow.frame();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the 'Update' button is pressed on the Simulation control tab.
        /// </summary>
        /// <param name="sender">The update button in the simulation view.</param>
        /// <param name="e">Not used.</param>
        private void SimulationViewUpdate_Click(object sender, EventArgs e)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            // Either may be null here: the button can be clicked before a controller exists or
            // after it is gone.
            if (m_view == null || simulationController == null)
            {
                return;
            }

            // Physics is synchronised only when the controller reports it needs it, and always
            // before the redraw, so the view shows the latest state.
            if (simulationController.NeedsPhysicsSynchronization)
            {
                simulationController.PhysicsSynchronization();
            }
            UpdateSimulationWindow();
        }

        /// <summary>
        /// Activated is called when we open the simulation view window, activate
        /// the current simulation if not already done in the open function,
        /// message queue will not be used here since this has to be done on UI thread
        /// and we're coming from the UI thread via the open command.
        /// </summary>
        protected override void Activated()
        {
            UpdateSimulationWindow();
        }

        /// <summary>
        /// Called when the simulation view window is painted.
        /// </summary>
        private void PaintEventHandler(object sender, PaintEventArgs e)
        {
            // The redraw is deferred through BeginInvoke, so frame() is not called from inside the
            // WinForms paint callback.
            SpaceClaimUtils.BeginInvoke(() => UpdateSimulationWindow());
        }

        /// <summary>
        /// Called when a key is pressed in the simulation view window.
        /// </summary>
        private void KeyEventHandler(object sender, KeyEventArgs e)
        {
            UpdateSimulationWindow();
        }

        /// <summary>
        /// Called when the mouse is moved in the simulation view window.
        /// </summary>
        private void MouseEventsHandler(object sender, MouseEventArgs e)
        {
            // Mouse-move redraws are suppressed during animation, presumably because the animation
            // drives its own updates.
            if (!Animation.IsAnimating)
            {
                UpdateSimulationWindow();
            }
        }

        /// <summary>
        /// Called when the SimulationController.ActiveSimulationController changes
        /// </summary>
        private void OnNewActiveSimulation(object sender, EventArgs e)
        {
            UpdateSimulationWindow();
        }

        /// <summary>
        /// Get the simulation view that is the DynamicsElementHost for this handler.
        /// </summary>
        public SimulationView SimulationView
        {
            get { return m_view; }
        }
    }
}
