using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// A capsule for the ribbon.
    /// </summary>
    internal class StepSimulationCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The name of the command capsule.
        /// </summary>
        public const string CommandName = "SelsaTo.StepSimulation";

        /// <summary>
        /// Initializes a new instance of the StepSimulationCapsule class.
        /// </summary>
        public StepSimulationCapsule()
            : base(CommandName,
                   () => Resources.StepSimulationText,
                   Resources.StepForwardRibbonImage,
                   () => Resources.StepSimulationHint,
                   "Ribbon Simulation",
                   "simulation-step")
        {
        }

        /// <summary>
        /// Initialize the Command object, setup Text, Hint, Guid, Image and ButtonLocation to be used by the Command.
        /// </summary>
        /// <param name="command">Command instance that will be executed.</param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Stepping is not a write-blocking command, so it does not run as a document
            // modification.
            command.IsWriteBlock = false;
            var shortcuts = new List<Keys>();
            // Ctrl+Period steps the simulation from the keyboard.
            shortcuts.Add(Keys.Control | Keys.OemPeriod);
            command.Shortcuts = shortcuts;
        }

        /// <summary>
        /// Called when you need to update the settings of the command, like enabling/disabling
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                // The loaded objects are not used in this method.
                DynamicsObjects bodies = StructureUtils.LoadDynamicsObjects(simulationController.Document);
                command.IsEnabled = true;

                // Once the simulation has reached its end, the step command is disabled and the
                // end-of-simulation hint is shown.
                if (simulationController.IsEndOfSimulation)
                {
                    command.IsEnabled = false;
                    command.DisabledHint = Resources.EndOfSimulationDisabledHint;
                }
            }
            else
            {
                command.IsEnabled = false;
                command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
            }
        }
       
        /// <summary>
        /// Called when the capsule is executed.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="context">The context.</param>
        /// <param name="buttonRect">The button rect.</param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Logger.Info(document: null, "User clicked 'Step'");
            // When the document check aborts the click is ignored; only the log line above is written.
            if (StructureUtils.CheckDocument() == Result.Abort)
            {
                return;
            }
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            
            if (simulationController != null)
            {
                DynamicsObjects bodies = StructureUtils.LoadDynamicsObjects(simulationController.Document);
                // Dynamics objects are reloaded for each step, so edits made since the last step
                // are included.
                simulationController.Step(bodies);
                // The playback tab may not exist, so it is activated only when present.
                if(SelsaToPlugin.PlaybackViewPanelTab != null)
                    SelsaToPlugin.PlaybackViewPanelTab.Activate();
            }
        }
    }
}
