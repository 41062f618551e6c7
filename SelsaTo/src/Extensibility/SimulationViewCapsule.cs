using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// A capsule for toggling the visibility of the simulation view tab.
    /// </summary>
    internal class SimulationViewCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The name of the toggle command capsule.
        /// </summary>
        public const string CommandName = "SelsaTo.ToggleSimulationView";

        /// <summary>
        /// Initializes a new instance of the SimulationViewCapsule class.
        /// </summary>
        public SimulationViewCapsule()
            : base(CommandName,
                   () => Resources.SimulationViewCapsuleText,
                   Resources.SimulationViewCapsuleImage,
                   () => Resources.SimulationViewCapsuleHint)
        {
        }
        
        /// <summary>
        /// Delegate for listening after this capsule has been updated.
        /// 
        /// OBS! Should be used with caution since its fired by the command manager
        /// when various types of events are fired, like selection changed.
        /// Consider using OnExecute() instead if possible.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Initializes the capsule, called after base constructor and prior to
        /// Update and execution.
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.IsEnabled = SimulationController.IsCurrentActivated();
        }

        /// <summary>
        /// Forcing an update where the ModificationManager.SimulationViewCapsule
        /// capsule is updated and the ModificationManager.SimulationViewWindowTabHandler 
        /// window is updated
        /// </summary>
        public void ForceUpdate()
        {
            // This runs the same path as a command-manager update, including a non-forced window
            // update.
            OnUpdate(Command);
        }

        /// <summary>
        /// Called when you need to update the settings of the command, like enabling/disabling
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // The command is disabled when there is no active window even if a simulation is
            // activated.
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated();

            // forceFrame is false because OnUpdate fires often, for example on selection changes.
            // The window redraws only when its simulation changed.
            ModificationManager.SimulationViewWindowTabHandler.UpdateSimulationWindow(forceFrame : false);

            // The toggle is shown only for developer-enabled licences, and this is re-evaluated on
            // every update.
            Command.IsVisible = LicenseControl.IsDeveloperEnabled;

            if (Updated != null)
            {
                Updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the capsule is executed.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="context">The execution context.</param>
        /// <param name="buttonRect">The button rectangle.</param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;

            if (simulationController != null)
            {
                SimulationViewWindowTabHandler tabHandler = ModificationManager.SimulationViewWindowTabHandler;
                
                // The tab is opened before synchronising, so the OpenGL window exists when
                // UpdateSimulationWindow runs.
                tabHandler.Open(simulationController);
                // Make sure we get the latest state in the controller.
                simulationController.PhysicsSynchronization();
                tabHandler.UpdateSimulationWindow();
                tabHandler.Activate();
            }
        }
    }
}
