using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{

    /// <summary>
    /// A capsule for sorting the structure view by constraints.
    /// </summary>
    internal class SortingConstraintCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The name of the command capsule.
        /// </summary>
        public const string CommandName = "SelsaTo.SortingConstraint";

        /// <summary>
        /// Initializes a new instance of the SortingConstraintCapsule class.
        /// </summary>
        public SortingConstraintCapsule()
            : base(CommandName,
                   () => Resources.SortingConstraintText,
                   Resources.Hinge16x16Image,
                   () => Resources.SortingConstraintHint)
        {
        }

        /// <summary>
        /// Called when you need to update the settings of the command, like enabling/disabling
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // Enablement comes from the structure view's sorting check for the CONSTRAINTS mode.
            Command.IsEnabled = StructureViewWrapper.GetStructureView().CanDoSorting(SimulationStructureView.StructureMode.CONSTRAINTS);
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                // With no active simulation, execution silently does nothing.
                simulationController.StructureMode = SimulationStructureView.StructureMode.CONSTRAINTS;
            }
        }
    }
}
