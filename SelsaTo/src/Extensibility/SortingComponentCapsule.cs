using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{

    /// <summary>
    /// A capsule for sorting the structure view by components.
    /// </summary>
    internal class SortingComponentCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The name of the command capsule.
        /// </summary>
        public const string CommandName = "SelsaTo.SortingComponent";

        /// <summary>
        /// Initializes a new instance of the SortingComponentCapsule class.
        /// </summary>
        public SortingComponentCapsule()
            : base(CommandName,
                   () => Resources.SortingComponentText,
                   Resources.Body16x16Image,
                   () => Resources.SortingComponentHint)
        {
        }

        /// <summary>
        /// Called when you need to update the settings of the command, like enabling/disabling
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // Enablement comes from the structure view, not from whether a controller exists.
            // Execute still checks for null.
            Command.IsEnabled = StructureViewWrapper.GetStructureView().CanDoSorting(SimulationStructureView.StructureMode.COMPONENTS);
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                // Setting StructureMode on the controller is what re-sorts the tree. Nothing
                // happens without an active simulation.
                simulationController.StructureMode = SimulationStructureView.StructureMode.COMPONENTS;
            }
        }
    }
}
